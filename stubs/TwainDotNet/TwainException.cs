// Stand-in for the TwainDotNet error (see Twain).
using System;

namespace TwainDotNet
{
    public class TwainException : Exception
    {
        public TwainException(string message)
            : base(message)
        {
        }
    }
}
