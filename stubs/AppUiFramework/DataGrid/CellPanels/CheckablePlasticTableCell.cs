// Stand-in for the AppUiFramework UI toolkit: a table cell with a check box before its image and text, telling the
// view when the user clicks it; its classes tell a whole check from a partial one.
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Styling;

namespace AppUiFramework.DataGrid.CellPanels
{
    public class CheckablePlasticTableCell<T> : PlasticTableCell
    {
        public delegate void OnCheckBoxClicked(T node, bool isChecked);

        public CheckablePlasticTableCell(
            bool isChecked,
            string text,
            IImage image,
            StyleType styleType,
            ColorType colorType,
            OnCheckBoxClicked onCheckBoxClicked,
            InlineCollection inlines,
            IList<string> checkBoxClasses)
            : base(text, image, styleType, colorType, inlines, false)
        {
            mOnCheckBoxClicked = onCheckBoxClicked;

            mCheckBox = new CheckBox { IsChecked = isChecked, MinWidth = 0 };

            if (checkBoxClasses != null)
                mCheckBox.Classes.AddRange(checkBoxClasses);

            mCheckBox.Click += CheckBox_Click;
            Styles.Add(new Style(selector => selector.OfType<CheckBox>().Class(HALF_CHECK_CLASS))
            {
                Setters = { new Setter(Visual.OpacityProperty, HALF_CHECK_OPACITY) }
            });
            Children.Insert(0, mCheckBox);
        }

        void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (mOnCheckBoxClicked != null && DataContext is T node)
                mOnCheckBoxClicked(node, mCheckBox.IsChecked == true);
        }

        readonly CheckBox mCheckBox;
        readonly OnCheckBoxClicked mOnCheckBoxClicked;

        const string HALF_CHECK_CLASS = "halfCheck";
        const double HALF_CHECK_OPACITY = 0.5;
    }
}
