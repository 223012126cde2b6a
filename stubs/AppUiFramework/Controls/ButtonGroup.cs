// Stand-in for the AppUiFramework UI toolkit: a row of joined toggle buttons of which one segment is selected.
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;

namespace AppUiFramework.Controls
{
    public class ButtonGroup : ContentControl
    {
        public event EventHandler SelectedSegmentChanged;

        public int SelectedSegment
        {
            get { return mSelectedSegment; }
            set
            {
                mSelectedSegment = value;
                UpdateButtons();
            }
        }

        public ButtonGroup()
        {
            Content = new StackPanel { Orientation = Orientation.Horizontal };
        }

        public void AddSegments(params object[] contents)
        {
            foreach (object content in contents)
            {
                ToggleButton button = new ToggleButton { Content = content };
                button.HorizontalAlignment = HorizontalAlignment.Stretch;
                button.HorizontalContentAlignment = HorizontalAlignment.Center;
                button.Click += Segment_Click;
                mButtons.Add(button);
                ((Panel)Content).Children.Add(button);
            }

            UpdateButtons();
        }

        public void SetButtonsMinHeight(double minHeight)
        {
            foreach (ToggleButton button in mButtons)
                button.MinHeight = minHeight;
        }

        public void SetButtonsPadding(Thickness padding)
        {
            foreach (ToggleButton button in mButtons)
                button.Padding = padding;
        }

        public void MakeUniformWidths()
        {
            Panel oldPanel = (Panel)Content;
            UniformGrid grid = new UniformGrid { Rows = 1 };

            oldPanel.Children.Clear();
            grid.Children.AddRange(mButtons);
            Content = grid;
        }

        public void Dispose()
        {
            foreach (ToggleButton button in mButtons)
                button.Click -= Segment_Click;
        }

        void Segment_Click(object sender, RoutedEventArgs e)
        {
            SelectedSegment = mButtons.IndexOf((ToggleButton)sender);
            SelectedSegmentChanged?.Invoke(this, EventArgs.Empty);
        }

        void UpdateButtons()
        {
            for (int i = 0; i < mButtons.Count; i++)
                mButtons[i].IsChecked = i == mSelectedSegment;
        }

        int mSelectedSegment;

        readonly List<ToggleButton> mButtons = new List<ToggleButton>();
    }
}
