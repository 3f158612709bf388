using System.Windows;

namespace DalsaTro
{
    /// <summary>
    /// Start of the tray uploader: keeps the command line (user, password hash, server) for
    /// StartFrom and opens it minimized, so only the tray icon shows.
    /// </summary>
    public partial class App : Application
    {
        public static string[] Args;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Args = e.Args;
            StartFrom startFrom = new StartFrom();
            startFrom.WindowState = WindowState.Minimized;
            startFrom.Show();
        }
    }
}
