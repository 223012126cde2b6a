// Stand-in for the AppUiFramework UI toolkit: the base dialog window (header of title, explanation or a title panel, content, buttons, and the
// popups a dialog lays over them); the content fills the height of a dialog that is not sized to its content.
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

        public Panel ButtonsPanel { get { return mButtons; } }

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

        public Panel HeaderPanel { get { return mHeaderPanel; } }

        public void SetTitle(Control title)
        {
            mHeaderPanel.Children.Add(title);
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
            {
                DockPanel.SetDock(control, Dock.Top);
                mComponents.Children.Add(control);
            }
        }

        public void AddLeftPanelInButtonsArea(Control control)
        {
            mButtonsArea.Children.Add(control);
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

            mComponents = new DockPanel();
            mComponents.Margin = ControlBuilder.Margin.DefaultVertical;

            mButtons = new StackPanel();
            mButtons.Orientation = Orientation.Horizontal;
            mButtons.HorizontalAlignment = HorizontalAlignment.Right;
            mButtons.VerticalAlignment = VerticalAlignment.Bottom;
            DockPanel.SetDock(mButtons, Dock.Right);

            mButtonsArea = new DockPanel();
            mButtonsArea.Children.Add(mButtons);

            Grid content = new Grid();
            content.Margin = new Thickness(DIALOG_MARGIN);

            mHeaderPanel = new StackPanel();
            mHeaderPanel.Children.Add(mTitle);
            mHeaderPanel.Children.Add(mExplanation);

            content.RowDefinitions = new RowDefinitions("Auto,*,Auto");
            content.Children.AddRange(new Control[] { mHeaderPanel, mComponents, mButtonsArea });

            for (int i = 0; i < content.Children.Count; i++)
                Grid.SetRow(content.Children[i], i);

            Content = new Panel { Children = { content } };
        }

        object mDialogResult;

        TextBlock mTitle;
        TextBlock mExplanation;
        StackPanel mHeaderPanel;
        DockPanel mComponents;
        DockPanel mButtonsArea;
        StackPanel mButtons;

        const int DIALOG_MARGIN = 20;
    }
}
