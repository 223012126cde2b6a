// Stand-in for the AppUiFramework UI toolkit's dialog host: a panel that shows a dialog over its content, dimmed
// behind it, and waits for the dialog's result.
using System.Threading;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;

namespace AppUiFramework.Controls.DialogHostAvalonia
{
    public class DialogHost : Grid
    {
        public Control Content
        {
            get { return mContent; }
            set
            {
                Children.Remove(mContent);
                mContent = value;
                Children.Insert(0, value);
            }
        }

        public bool CloseOnClickAway { get; set; }

        internal void Show(Border dialog, bool closeOnClickAway, System.Action close)
        {
            closeOnClickAway = closeOnClickAway || CloseOnClickAway;

            Border card = new Border();
            card.Background = Brushes.White;
            card.CornerRadius = new CornerRadius(4);
            card.HorizontalAlignment = HorizontalAlignment.Center;
            card.VerticalAlignment = VerticalAlignment.Center;
            card.Child = dialog;

            Border overlay = new Border();
            overlay.Background = new SolidColorBrush(Colors.Black, 0.4);
            overlay.Child = card;

            overlay.PointerPressed += (sender, args) =>
            {
                if (closeOnClickAway && args.Source == overlay)
                    close();
            };

            Children.Add(overlay);
        }

        internal void Hide(Border dialog)
        {
            Border card = (Border)dialog.Parent;
            Children.Remove((Control)card.Parent);
            card.Child = null;
        }

        Control mContent;
    }

    public class DialogHostContent<T> : Border
    {
        public DialogHostContent(DialogHost dialogHost)
        {
            mDialogHost = dialogHost;
        }

        public T ShowDialog(bool closeOnClickAway)
        {
            mDialogHost.Show(this, closeOnClickAway, () => Close(default(T)));

            using (mLoopEnd = new CancellationTokenSource())
                Dispatcher.UIThread.MainLoop(mLoopEnd.Token);

            return mResult;
        }

        public void Close(T result)
        {
            mResult = result;
            mDialogHost.Hide(this);
            mLoopEnd?.Cancel();
        }

        readonly DialogHost mDialogHost;
        CancellationTokenSource mLoopEnd;
        T mResult;
    }
}
