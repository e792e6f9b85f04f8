// Stand-in for the key list of a Veldevik TextEditor (commercial Veldevik code editor, not available
// here): actions bound to keys, run by the editor when the key is pressed.
using Veldevik.Editor.Wpf.GestureConverter;

namespace Veldevik.Editor.Wpf
{
    public class KeyList
    {
        private readonly Dictionary<Keys, Action> actions = new();

        public void AddNormal(Keys keys, Action action)
        {
            actions[keys] = action;
        }

        internal bool Execute(Keys keys)
        {
            if (!actions.TryGetValue(keys, out var action))
                return false;
            action();
            return true;
        }
    }
}
