// Stand-in for the key values of the commercial Veldevik code editor (not available here): a key code (the
// WPF System.Windows.Input.Key value) or'ed with modifier flags.
namespace Veldevik.Editor.Wpf.GestureConverter
{
    [Flags]
    public enum Keys
    {
        None = 0,
        KeyCode = 0xFFFF,
        Shift = 0x10000,
        Control = 0x20000,
        Alt = 0x40000,
    }
}
