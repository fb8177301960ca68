using System;
using System.Linq;
using System.Windows;

namespace Installer
{
    /// <summary>
    /// The installer's WPF application. It shows MainWindow, which installs at once, without
    /// asking, when the installer is started with /quiet.
    /// </summary>
    public class App : Application
    {
        public static bool IsQuietMode { get; private set; }

        [STAThread]
        public static void Main(string[] args)
        {
            IsQuietMode = args.Any(arg => string.Equals(arg, "/quiet", StringComparison.OrdinalIgnoreCase));
            new App().Run(new MainWindow());
        }
    }
}
