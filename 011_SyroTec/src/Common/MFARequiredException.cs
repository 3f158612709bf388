/*
 * Declares two exception types: one with no message, and one whose message is fixed as "Invalid
 * Handle".
 */
using System;

namespace SyroTec.Common
{
    public class MFARequiredException :  System.Exception
    {

        public MFARequiredException()
        {
        }

        
    }

    public class InvalidHandleException : System.Exception
    {

        public InvalidHandleException() : base("Invalid Handle")
        {
        }
    }
}
