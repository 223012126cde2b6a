// Stand-in for the AppUiFramework UI toolkit: the base dialog window (title, explanation, content, buttons, and the
// popups a dialog lays over them).
using System.Threading;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Threading;

using AppUiFramework.Theme;

using PlasticGui;

namespace AppUiFramework
{
    public class PlasticDialog : Window, IPlasticDialogCloser
    {
        public PlasticDialog()
        {
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.DialogBackground);

            BuildComponents();
        }

        public void Close(DialogResult dialogResult)
        {
            mDialogResult = dialogResult;
            base.Close(dialogResult);
        }

        public DialogResult ShowDialogSync(Window owner)
        {
            return ShowDialogSync<DialogResult>(owner);
        }

        public T ShowDialogSync<T>(Window owner)
        {
            Task<T> task = ShowDialogTask<T>(owner);

            using (CancellationTokenSource loopEnd = new CancellationTokenSource())
            {
                task.ContinueWith(
                    t => loopEnd.Cancel(),
                    TaskScheduler.FromCurrentSynchronizationContext());

                if (!task.IsCompleted)
                    Dispatcher.UIThread.MainLoop(loopEnd.Token);
            }

            return task.Result;
        }

        public void SetTitle(string title)
        {
            mTitle.Text = title;
            mTitle.IsVisible = !string.IsNullOrEmpty(title);
        }

        public void SetExplanation(string explanation)
        {
            mExplanation.Text = explanation;
            mExplanation.IsVisible = !string.IsNullOrEmpty(explanation);
        }

        public void AddComponents(params Control[] controls)
        {
            EntriesPacker.SetComponentLayoutForDialog(true, controls);

            foreach (Control control in controls)
                mComponents.Children.Add(control);
        }

        public void AddLeftPanelInButtonsArea(Control control)
        {
            mButtonsArea.Children.Add(control);
        }

        public void AddFillPanelInButtonsArea(Control control)
        {
            mButtonsArea.Children.Add(control);
        }

        public void SetTitle(Control title)
        {
            mTitle.IsVisible = false;
            ((Panel)mTitle.Parent).Children.Insert(0, title);
        }

        public void AddButtons(Button okButton, Button cancelButton, Button extraButton = null)
        {
            foreach (Button button in new Button[] { extraButton, okButton, cancelButton })
            {
                if (button == null)
                    continue;

                button.Margin = ControlBuilder.Margin.DefaultLeft;
                mButtons.Children.Add(button);
            }
        }

        public void AddButtonsToPanel(Panel panel, params Button[] buttons)
        {
            foreach (Button button in buttons)
            {
                button.Margin = ControlBuilder.Margin.DefaultLeft;
                panel.Children.Add(button);
            }
        }

        void IPlasticDialogCloser.CloseDialog()
        {
            Close(DialogResult.Ok);
        }

        Task<T> ShowDialogTask<T>(Window owner)
        {
            if (owner != null && owner.IsVisible)
                return ShowDialog<T>(owner);

            TaskCompletionSource<T> result = new TaskCompletionSource<T>();
            Closed += (sender, args) => result.TrySetResult(
                mDialogResult is T value ? value : default(T));
            Show();
            return result.Task;
        }

        void BuildComponents()
        {
            mTitle = ControlBuilder.TextBlocks.CreateTitle(string.Empty);
            mTitle.IsVisible = false;

            mExplanation = ControlBuilder.TextBlocks.CreateMultilineTextBlock(string.Empty);
            mExplanation.Margin = ControlBuilder.Margin.DefaultTop;
            mExplanation.IsVisible = false;

            mComponents = new StackPanel();
            mComponents.Margin = ControlBuilder.Margin.DefaultVertical;

            mButtons = new StackPanel();
            mButtons.Orientation = Orientation.Horizontal;
            mButtons.HorizontalAlignment = HorizontalAlignment.Right;
            mButtons.VerticalAlignment = VerticalAlignment.Bottom;
            DockPanel.SetDock(mButtons, Dock.Right);

            mButtonsArea = new DockPanel();
            mButtonsArea.Children.Add(mButtons);

            StackPanel content = new StackPanel();
            content.Margin = new Thickness(DIALOG_MARGIN);
            content.Children.Add(mTitle);
            content.Children.Add(mExplanation);
            content.Children.Add(mComponents);
            content.Children.Add(mButtonsArea);

            Content = new Panel { Children = { content } };
        }

        object mDialogResult;

        TextBlock mTitle;
        TextBlock mExplanation;
        StackPanel mComponents;
        DockPanel mButtonsArea;
        StackPanel mButtons;

        const int DIALOG_MARGIN = 20;
    }
}
