// Stand-in for the AppUiFramework UI toolkit: a keyboard shortcut, whether a key press is it, and its text.
using Avalonia.Input;

namespace AppUiFramework.Keys
{
    public class Shortcut
    {
        public Shortcut(Key key, KeyModifiers modifiers)
        {
            mGesture = new KeyGesture(key, modifiers);
        }

        public bool Matches(KeyEventArgs keyEvent)
        {
            return mGesture.Matches(keyEvent);
        }

        public string ToDisplayString()
        {
            return mGesture.ToString();
        }

        readonly KeyGesture mGesture;
    }
}
