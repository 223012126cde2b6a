// Stand-in for the AppUiFramework UI toolkit: a button that opens a filter's popup and shows the filter applied, with
// a clear button that raises ClearFilterClick; its popups are as wide as their content.
using System;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;

namespace AppUiFramework.Controls
{
    public class FilterButton : Button
    {
        public static readonly RoutedEvent<RoutedEventArgs> ClearFilterClickEvent =
            RoutedEvent.Register<FilterButton, RoutedEventArgs>("ClearFilterClick", RoutingStrategies.Bubble);

        public string Title
        {
            set { mTitleText = value; UpdateFilterVisibility(); }
        }

        public string FilterText
        {
            get { return mFilterText.Text; }
            set { mFilterText.Text = value; UpdateFilterVisibility(); }
        }

        public string FilterTooltipText
        {
            set { ToolTip.SetTip(mFilterText, string.IsNullOrEmpty(value) ? null : value); }
        }

        public bool AllowClearFilter
        {
            set { mAllowClearFilter = value; UpdateFilterVisibility(); }
        }

        public FilterButton()
        {
            mTitle = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            mFilterText = new TextBlock
            {
                FontWeight = FontWeight.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center
            };
            mClearButton = new Button { Content = "\u2715", Padding = new Avalonia.Thickness(4, 0), MinHeight = 0 };
            mClearButton.Click += ClearButton_Click;

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(mTitle, Dock.Left);
            DockPanel.SetDock(mClearButton, Dock.Right);
            panel.Children.Add(mTitle);
            panel.Children.Add(mClearButton);
            panel.Children.Add(mFilterText);
            Content = panel;

            Styles.Add(new Style(selector => selector.OfType<FlyoutPresenter>())
            {
                Setters = { new Setter(MaxWidthProperty, double.PositiveInfinity) }
            });

            UpdateFilterVisibility();
        }

        protected override Type StyleKeyOverride { get { return typeof(Button); } }

        void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            RaiseEvent(new RoutedEventArgs(ClearFilterClickEvent));
            FilterText = string.Empty;
        }

        void UpdateFilterVisibility()
        {
            bool hasFilter = !string.IsNullOrEmpty(mFilterText.Text);

            mTitle.Text = hasFilter ? mTitleText + ":" : mTitleText;
            mFilterText.Margin = new Avalonia.Thickness(hasFilter ? 4 : 0, 0, 0, 0);
            mClearButton.IsVisible = hasFilter && mAllowClearFilter;
        }

        string mTitleText;
        bool mAllowClearFilter = true;

        readonly TextBlock mTitle;
        readonly TextBlock mFilterText;
        readonly Button mClearButton;
    }
}
