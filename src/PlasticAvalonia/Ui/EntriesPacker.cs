/*
 * Applies the framework's dialog layout (passing false as its flag) to the given controls, then
 * appends them to the panel in argument order.
 */
using Avalonia.Controls;

using AppUiFramework;

namespace PlasticAvalonia.Ui
{
    internal static class PanelPacker
    {
        internal static void AddComponents(
            Panel parentPanel,
            params Control[] controls)
        {
            AppUiFramework.EntriesPacker.
                SetComponentLayoutForDialog(false, controls);

            foreach(Control control in controls)
                parentPanel.Children.Add(control);
        }
    }
}
