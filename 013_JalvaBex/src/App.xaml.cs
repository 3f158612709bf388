using System;
using System.Linq;
using System.Windows;

namespace JalvaBex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Each exit code names the failed check: -1 for fewer than three arguments, -2 for a
            // folder name outside 1–20 characters, -3 for a monitor name outside 2–20 characters,
            // -4 for a document-feeder switch that is neither true nor false.
            if (e.Args == null || e.Args.Count() < 3)
                Environment.Exit(-1);
            if (e.Args[0].Length > 20 || e.Args[0].Length <= 0)
                Environment.Exit(-2);
            if (e.Args[1].Length > 20 || e.Args[1].Length <= 1)
                Environment.Exit(-3);

            bool dfOn = true;
            
            if (Boolean.TryParse(e.Args[2], out dfOn))
            {
                JalvaBexWindow mw = new JalvaBexWindow(e.Args[0], e.Args[1], dfOn);
                mw.Show();
            }
            else
                Environment.Exit(-4);
        }
    }
}
