// Stand-in for the AppUiFramework UI toolkit: a menu item with a check mark.
using Avalonia.Controls;

namespace AppUiFramework.Menu
{
    public class CheckMenuItem
    {
        public MenuItem MenuItem { get { return mMenuItem; } }

        public bool IsChecked
        {
            get { return mMenuItem.IsChecked; }
            set { mMenuItem.IsChecked = value; }
        }

        public string Header
        {
            get { return (string)mMenuItem.Header; }
            set { mMenuItem.Header = value; }
        }

        public CheckMenuItem()
            : this(new MenuItem())
        {
        }

        public CheckMenuItem(MenuItem menuItem)
        {
            mMenuItem = menuItem;
            mMenuItem.ToggleType = MenuItemToggleType.CheckBox;
        }

        readonly MenuItem mMenuItem;
    }
}
