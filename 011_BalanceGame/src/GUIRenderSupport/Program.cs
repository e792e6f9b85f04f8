using System.Windows;
using BalanceGame;
using BalanceGame.Game;
using BalanceGame.Rendering;

namespace GUIRenderSupport;

/// <summary>Host entry point: opens the game window for a host application.</summary>
public static class RenderSurface
{
    /// <summary>
    /// Holds at most one open window; it is cleared only when that same window closes.
    /// </summary>
    private static MainWindow? current;

    /// <summary>Opens the game window, or brings the open one forward showing the game scene.</summary>
    public static void Open(Window? owner = null) => Open(owner, false);

    /// <summary>Opens the game window, or brings the open one forward, showing the ambient scene.</summary>
    public static void OpenAmbient(Window? owner = null) => Open(owner, true);

    private static void Open(Window? owner, bool ambient)
    {
        if (current is not null)
        {
            try
            {
                current.View.ShowScene(ambient);
                if (current.WindowState == WindowState.Minimized) current.WindowState = WindowState.Normal;
                current.Activate();
            }
            catch (Exception) { }
            // A window already exists, so a second one is never created; failures while bringing
            // it forward are ignored.
            return;
        }
        MainWindow? opened = null;
        try
        {
            opened = new MainWindow();
            opened.View.ShowScene(ambient);
            opened.Owner = owner;
            opened.WindowStartupLocation = owner is null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
            opened.ShowInTaskbar = true;
            opened.FitToWorkArea();
            var window = opened;
            // Clears the slot only if it still holds this window, so a late Closed from another
            // window cannot clear the current one.
            opened.Closed += (_, _) => { if (ReferenceEquals(current, window)) current = null; };
            current = opened;
            opened.Show();
        }
        catch (Exception)
        {
            // On any failure the half-built window is shut down and closed and the slot freed, so
            // the next Open starts fresh.
            if (opened is not null)
            {
                try { opened.View?.Shutdown(); opened.Close(); } catch { }
                if (ReferenceEquals(current, opened)) current = null;
            }
        }
    }
}
