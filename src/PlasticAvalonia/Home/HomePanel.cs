/*
 * Declares, inside the partial HomePanel, an interface for containers that can show and hide a
 * topbar.
 */
namespace PlasticAvalonia.Home
{
    internal partial class HomePanel
    {
        internal interface ITopbarContainer
        {
            void ShowTopbar();
            void HideTopbar();
        }
    }
}
