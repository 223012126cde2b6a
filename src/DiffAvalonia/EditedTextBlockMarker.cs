/*
 * Appends or strips a trailing " *" on a TextBox's text to flag edited content; both calls check
 * first, so repeating either leaves at most one mark.
 */
using Avalonia.Controls;

namespace DiffAvalonia
{
    internal static class EditedTextBlockMarker
    {
        internal static void AddMark(TextBox textBox)
        {
            if (!textBox.Text.EndsWith(MARK))
                textBox.Text += MARK;
        }

        internal static void RemoveMark(TextBox textBox)
        {
            if (textBox.Text.EndsWith(MARK))
                textBox.Text = textBox.Text.Substring(0, textBox.Text.Length - MARK.Length);
        }

        const string MARK = " *";
    }
}
