using System;
using System.Windows.Input;

namespace SyroTec
{
    /// <summary>
    /// Shows the wait cursor over the program while in scope: using (new WaitCursor()) { ... }.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private readonly Cursor previous;

        public WaitCursor()
        {
            previous = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = previous;
        }
    }
}
