// Stand-in for the AppUiFramework UI toolkit: a popup shown beside a button for a while after it is clicked.
using System;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Threading;

namespace AppUiFramework.Controls
{
    public class ButtonTransientTooltip
    {
        public Popup Popup { get { return mPopup; } }

        public TimeSpan TransientTime
        {
            set { mTimer.Interval = value; }
        }

        public ButtonTransientTooltip(Button button)
        {
            mButton = button;

            mPopup = new Popup();
            mPopup.PlacementTarget = button;
            ((ISetLogicalParent)mPopup).SetParent(button);

            mTimer = new DispatcherTimer();
            mTimer.Tick += Timer_Tick;

            mButton.Click += Button_Click;
        }

        public void Dispose()
        {
            mTimer.Stop();
            mPopup.IsOpen = false;
            mButton.Click -= Button_Click;
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            mPopup.IsOpen = true;
            mTimer.Stop();
            mTimer.Start();
        }

        void Timer_Tick(object sender, EventArgs e)
        {
            mTimer.Stop();
            mPopup.IsOpen = false;
        }

        readonly Button mButton;
        readonly Popup mPopup;
        readonly DispatcherTimer mTimer;
    }
}
