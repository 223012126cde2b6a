// Stand-in for the AppUiFramework UI toolkit: finds the nearest ancestor of a kind in the visual tree.
using System.Linq;

using Avalonia;
using Avalonia.VisualTree;

namespace AppUiFramework
{
    public static class VisualTreeFinder
    {
        public static T FindParent<T>(Visual visual) where T : class
        {
            return visual.GetVisualAncestors().OfType<T>().FirstOrDefault();
        }
    }
}
