// Stand-in for the AppUiFramework UI toolkit: the stacked items of a combo box's popup.
using Avalonia.Controls;

namespace AppUiFramework.Controls
{
    public class StackPopupPanel : StackPanel
    {
        public StackPopupPanel()
        {
            MinWidth = MIN_WIDTH;
        }

        const double MIN_WIDTH = 220;
    }
}
