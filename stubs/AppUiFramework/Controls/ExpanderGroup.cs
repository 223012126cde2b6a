// Stand-in for the AppUiFramework UI toolkit: expanders stacked in a column that share its height among the open ones.
using System.Collections.Generic;

using Avalonia.Controls;

namespace AppUiFramework.Controls
{
    public class ExpanderGroup : Grid
    {
        public List<Expander> Expanders { get; } = new List<Expander>();

        public void Add(Control header, Control content)
        {
            Expander expander = new Expander();
            expander.Header = header;
            expander.Content = content;
            expander.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch;
            expander.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Stretch;
            expander.PropertyChanged += (sender, e) =>
            {
                if (e.Property == Expander.IsExpandedProperty)
                    UpdateRowHeights();
            };

            SetRow(expander, Expanders.Count);
            RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            Expanders.Add(expander);
            Children.Add(expander);
        }

        public void Expand(int index)
        {
            Expanders[index].IsExpanded = true;
        }

        public void ExpandAll()
        {
            foreach (Expander expander in Expanders)
                expander.IsExpanded = true;
        }

        void UpdateRowHeights()
        {
            for (int i = 0; i < Expanders.Count; i++)
            {
                RowDefinitions[i].Height = Expanders[i].IsExpanded ? GridLength.Star : GridLength.Auto;
            }
        }
    }
}
