/*
 * A button whose template is built in code. The template is a border bound to the button's
 * background, holding a dock panel with a named empty part docked right and a content presenter
 * filling the remaining space. A click opens the attached context menu. Opening or closing a
 * flyout, and closing the context menu, switch an optional pseudo-class on or off so styles can
 * react to the open state.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

namespace PlasticAvalonia.WorkspaceWindow.Topbar
{
    internal class DropDownButton : Button
    {
        internal string PseudoClassToSetWhenMenuIsOpened { get; set; }

        internal DropDownButton()
        {
            Template = new FuncControlTemplate<DropDownButton>(BuildTemplate);
            Background = Brushes.Transparent;
        }

        protected override void OnClick()
        {
            base.OnClick();

            if (ContextMenu == null)
                return;

            // The handler is removed before it is added so that repeated clicks never leave
            // several subscriptions on the same menu.
            ContextMenu.Closed -= Menu_Closed;
            ContextMenu.Closed += Menu_Closed;
            ContextMenu.Open(this);

            SetMenuOpened(true);
        }

        protected override void OnFlyoutOpened()
        {
            base.OnFlyoutOpened();

            SetMenuOpened(true);
        }

        protected override void OnFlyoutClosed()
        {
            base.OnFlyoutClosed();

            SetMenuOpened(false);
        }

        void Menu_Closed(object sender, RoutedEventArgs e)
        {
            SetMenuOpened(false);
        }

        void SetMenuOpened(bool bIsOpened)
        {
            // When no pseudo-class name is set, the open state is not reflected at all.
            if (PseudoClassToSetWhenMenuIsOpened != null)
                PseudoClasses.Set(PseudoClassToSetWhenMenuIsOpened, bIsOpened);
        }

        static Control BuildTemplate(DropDownButton button, INameScope scope)
        {
            Panel rightArrowShape = new Panel();
            rightArrowShape.Name = RIGHT_ARROW_SHAPE_PART;
            // Registering the part in the template name scope lets it be found later by its part
            // name.
            rightArrowShape.RegisterInNameScope(scope);

            ContentPresenter content = new ContentPresenter();
            content.Name = "PART_ContentPresenter";
            content.VerticalAlignment = VerticalAlignment.Center;
            // These are bindings, not copies, so later changes to the button's content or padding
            // reach the presenter.
            content[!ContentPresenter.ContentProperty] = button[!ContentProperty];
            content[!ContentPresenter.PaddingProperty] = button[!PaddingProperty];

            DockPanel.SetDock(rightArrowShape, Dock.Right);

            DockPanel panel = new DockPanel();
            // The docked part is added first, and the content presenter is added last so it takes
            // the leftover space of the dock panel.
            panel.Children.Add(rightArrowShape);
            panel.Children.Add(content);

            Border result = new Border();
            result[!Border.BackgroundProperty] = button[!BackgroundProperty];
            result.Child = panel;
            return result;
        }

        const string RIGHT_ARROW_SHAPE_PART = "PART_RightArrowShape";
    }
}
