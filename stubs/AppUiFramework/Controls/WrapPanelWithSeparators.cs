// Stand-in for the AppUiFramework UI toolkit: a wrap panel that hides the separators starting or ending a line.
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;

namespace AppUiFramework.Controls
{
    public class WrapPanelWithSeparators : WrapPanel
    {
        public static readonly AttachedProperty<bool> IsSeparatorProperty =
            AvaloniaProperty.RegisterAttached<WrapPanelWithSeparators, Control, bool>("IsSeparator");

        public static void SetIsSeparator(Control control, bool value)
        {
            control.SetValue(IsSeparatorProperty, value);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size result = base.ArrangeOverride(finalSize);

            List<Control> visible = new List<Control>();
            foreach (Control child in Children)
            {
                if (child.IsVisible)
                    visible.Add(child);
            }

            for (int i = 0; i < visible.Count; i++)
            {
                if (!visible[i].GetValue(IsSeparatorProperty))
                    continue;

                bool bStartsLine = i == 0 || visible[i - 1].Bounds.Y != visible[i].Bounds.Y;
                bool bEndsLine = i == visible.Count - 1 || visible[i + 1].Bounds.Y != visible[i].Bounds.Y;
                visible[i].Opacity = bStartsLine || bEndsLine ? 0 : 1;
            }

            return result;
        }
    }
}
