// Stand-in for the AppUiFramework UI toolkit: a search box that filters its table as the user types; Ctrl+F in its window focuses it.
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using PlasticGui;

namespace AppUiFramework
{
    public class FilterEntry : TextBox
    {
        public FilterEntry(IFilterableTable table, Control window)
        {
            mTable = table;
            mWindow = window;

            mWindow.AddHandler(KeyDownEvent, Window_KeyDown, RoutingStrategies.Tunnel);
        }

        public string GetText()
        {
            return Text ?? string.Empty;
        }

        public Filter GetFilter()
        {
            return new Filter(GetText());
        }

        public void ClearFilter()
        {
            Text = string.Empty;
        }

        public void SetFocus()
        {
            Focus();
        }

        public void EnableDynamicWidth()
        {
            Width = double.NaN;
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch;
        }

        public void SetCustomMargin(Thickness margin)
        {
            Margin = margin;
        }

        public void Dispose()
        {
            mWindow.RemoveHandler(KeyDownEvent, Window_KeyDown);
        }

        protected override Type StyleKeyOverride { get { return typeof(TextBox); } }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            if (change.Property == TextProperty)
                mTable.ApplyFilter(new Filter(GetText()));
        }

        void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.F || e.KeyModifiers != KeyModifiers.Control)
                return;

            Focus();
            e.Handled = true;
        }

        readonly IFilterableTable mTable;
        readonly Control mWindow;
    }
}
