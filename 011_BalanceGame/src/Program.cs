/*
 * Starts the game standalone: a "break" or "--break" argument, in any case, opens the ambient
 * scene instead, and the app exits when the window closes.
 */
using System.Windows;
using BalanceGame;

namespace BalanceGame;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        var ambient = args.Any(a => a.Equals("break", StringComparison.OrdinalIgnoreCase) || a.Equals("--break", StringComparison.OrdinalIgnoreCase));
        var app = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
        var window = new MainWindow();
        window.View.ShowScene(ambient);
        window.FitToWorkArea();
        app.Run(window);
    }
}
