// Stand-in for the AppUiFramework UI toolkit: a border around one child whose subclasses draw their own content.
using Avalonia.Controls;

namespace AppUiFramework.Controls
{
    public class DrawableBorder : Decorator
    {
    }
}
