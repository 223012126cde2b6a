/*
 * Extension method that turns a key gesture into display text, and returns an empty string for a
 * null gesture.
 */
using Avalonia.Input;

namespace PlasticAvalonia.Ui
{
    internal static class KeyGestureText
    {
        internal static string ToDisplayString(this KeyGesture keyGesture)
        {
            if (keyGesture == null)
                return string.Empty;

            // The "p" format asks Avalonia for platform-specific gesture text.
            return keyGesture.ToString("p", null);
        }
    }
}
