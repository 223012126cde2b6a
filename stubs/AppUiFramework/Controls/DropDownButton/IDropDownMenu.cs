// Stand-in for the AppUiFramework UI toolkit: the items of a drop-down button's menu and who is told which was clicked.
using System.Collections.Generic;

using Avalonia.Controls;

namespace AppUiFramework.Controls.DropDownButton
{
    public interface IDropDownMenu
    {
        List<Control> GetItems();
        void OnClick(string tag);
    }
}
