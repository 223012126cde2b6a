/*
 * Extension property for TextView: it reads the scroll offset through IScrollable and writes it
 * through ILogicalScrollable, whose Offset has a setter.
 */
using Avalonia;
using Avalonia.Controls.Primitives;

using AvaloniaEdit.Rendering;

namespace SemanticMergeAvalonia.Scroll
{
    internal static class TextViewOffset
    {
        extension(TextView textView)
        {
            internal Vector Offset
            {
                get { return ((IScrollable)textView).Offset; }
                set { ((ILogicalScrollable)textView).Offset = value; }
            }
        }
    }
}
