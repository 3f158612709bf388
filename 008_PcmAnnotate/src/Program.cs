using System;
using System.Windows.Forms;

namespace PcmAnnotate
{
    static class Program
    {
        /// <summary>
        /// The form reads the image path from the command line itself.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new VascularForm());
        }
    }
}
