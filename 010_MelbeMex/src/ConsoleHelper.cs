/*
 * Sends a simulated Enter keystroke to the active window and ignores any failure to send it.
 */
namespace MelbeMex
{
    using System;
    using System.Windows.Forms;

    public class ConsoleHelper
    {
        public static void Detach()
        {
            try
            {
                SendKeys.SendWait("{ENTER}");
            }
            catch (Exception ex) { }
        }
    }
}
