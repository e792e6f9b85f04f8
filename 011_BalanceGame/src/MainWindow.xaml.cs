/*
 * The standalone game window. It builds its XAML content, shrinks the scene to fit the screen's
 * work area, and passes keyboard, focus and title-strip mouse input on to the scene's view. Each
 * handler swallows its own exceptions so that one failing input call does not escape the window.
 * Closing the window shuts the view down.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BalanceGame.Rendering;

namespace BalanceGame;

/// <summary>The standalone window, sized to the work area instead of popping at 1280×720 and running off screen.</summary>
internal partial class MainWindow : Window
{
    public MainWindow()
    {
        // If building the content throws, the half-built window is closed and the exception is
        // rethrown to the caller.
        try { InitializeComponent(); }
        catch { try { Close(); } catch { } throw; }
    }

    /// <summary>Space left free of the work area on each axis.</summary>
    private const double ChromeAllowanceWidth = 4;
    private const double ChromeAllowanceHeight = 4;

    /// <summary>Shrinks the scene, keeping 16:9, so that it fits the work area.</summary>
    internal void FitToWorkArea()
    {
        var area = SystemParameters.WorkArea;
        // Width is capped both directly and by what the height allows at 16:9; for a 1280×680 work
        // area this gives min(1276, 676×16/9 ≈ 1201.8), so about 1201.8 wide by 676 high.
        var side = Math.Min(area.Width - ChromeAllowanceWidth, (area.Height - ChromeAllowanceHeight) * 16.0 / 9);
        // The scene is only ever shrunk, never enlarged past its set size.
        if (side < Scene.Width) { Scene.Width = side; Scene.Height = side * 9 / 16; }
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            // Escape is consumed here and closes the window, so the view never receives it.
            if (e.Key == Key.Escape) { e.Handled = true; Close(); return; }
            // Arrow keys are marked handled so they go only to the view for steering.
            if (e.Key is Key.Left or Key.Right) e.Handled = true;
            View.HandleKey(e.Key, e.IsRepeat);
        }
        catch (Exception) { }
    }

    private void OnPreviewKeyUp(object sender, KeyEventArgs e)
    {
        try
        {
            if (e.Key is Key.Left or Key.Right) e.Handled = true;
            View.HandleKeyUp(e.Key);
        }
        catch (Exception) { }
    }

    private void OnDeactivated(object? sender, EventArgs e)
    {
        // After focus is lost, key-up events may never arrive, so held arrows are released here to
        // stop steering.
        try { View?.ReleaseKeys(); }
        catch (Exception) { }
    }

    private void OnDragStrip(object sender, MouseButtonEventArgs e)
    {
        try { if (e.ButtonState == MouseButtonState.Pressed) DragMove(); }
        catch (Exception) { }
    }

    private void OnMinimizeClick(object sender, RoutedEventArgs e)
    {
        try { WindowState = WindowState.Minimized; }
        catch (Exception) { }
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        try { Close(); }
        catch (Exception) { }
    }

    private void OnClosed(object? sender, EventArgs e)
    {
        try { View?.Shutdown(); }
        catch (Exception) { }
    }
}
