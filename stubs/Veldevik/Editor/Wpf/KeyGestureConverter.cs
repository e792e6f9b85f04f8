// Stand-in for Veldevik.Editor.Wpf.GestureConverter.KeyGestureConverter of the commercial Veldevik code
// editor (not available here): turns a key name such as "Ctrl+Shift+F" or "F5" into a Keys value.
using System.Windows.Input;

namespace Veldevik.Editor.Wpf.GestureConverter
{
    public static class KeyGestureConverter
    {
        /// <summary>Parses "[Ctrl+][Shift+][Alt+]Key"; throws for an unknown name.</summary>
        public static Keys FromString(string keyName)
        {
            string[] parts = keyName.Split('+', StringSplitOptions.TrimEntries);
            var modifiers = ModifierKeys.None;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                modifiers |= parts[i].ToUpperInvariant() switch
                {
                    "CTRL" or "CONTROL" => ModifierKeys.Control,
                    "SHIFT" => ModifierKeys.Shift,
                    "ALT" => ModifierKeys.Alt,
                    _ => throw new ArgumentException("Unknown modifier '" + parts[i] + "'.", nameof(keyName)),
                };
            }
            var key = (Key)new KeyConverter().ConvertFromInvariantString(parts[^1])!;
            return key == Key.None ? Keys.None : FromKey(key, modifiers);
        }

        internal static Keys FromKey(Key key, ModifierKeys modifiers)
        {
            var keys = (Keys)(int)key;
            if (modifiers.HasFlag(ModifierKeys.Control))
                keys |= Keys.Control;
            if (modifiers.HasFlag(ModifierKeys.Shift))
                keys |= Keys.Shift;
            if (modifiers.HasFlag(ModifierKeys.Alt))
                keys |= Keys.Alt;
            return keys;
        }
    }
}
