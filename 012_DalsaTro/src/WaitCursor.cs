using System;
using System.Windows.Input;

namespace DalsaTro
{
    /// <summary>
    /// Shows the wait cursor while in scope: using (new WaitCursor()) { ... }.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private Cursor previousCursor;

        public WaitCursor()
        {
            previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = previousCursor;
        }
    }
}
