// Stand-in for the AppUiFramework UI toolkit: the panel beside a view where its contextual help shows.
using Avalonia.Controls;

namespace AppUiFramework.Help
{
    public class HelpPanel : Border
    {
    }
}
