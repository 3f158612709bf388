/*
 * Entry point that starts the WPF app on an STA thread; the app keeps running until Shutdown is
 * called explicitly, even after windows close.
 */
using System;
using System.Windows;

namespace MelbeMex
{
    class Startup
    {

        [STAThread]
        public static void Main()
        {
            var app = new App();
            app.InitializeComponent();
            app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            app.Run();
        }
    }
}
