// Stand-in for the AppUiFramework UI toolkit: the zoom level of the windows and who listens to its changes.
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace AppUiFramework
{
    public class ZoomHandler
    {
        public interface IChangedListener
        {
            void ZoomLevelChanged(double zoomLevel);
        }

        public static ZoomHandler Instance { get; } = new ZoomHandler();

        public static ICommand ZoomInCommand { get; } = new ZoomCommand(level => level + ZOOM_STEP);
        public static ICommand ZoomOutCommand { get; } = new ZoomCommand(level => Math.Max(ZOOM_STEP, level - ZOOM_STEP));
        public static ICommand ZoomResetCommand { get; } = new ZoomCommand(level => DEFAULT_ZOOM_LEVEL);

        public double ZoomLevel { get { return mZoomLevel; } }

        public void RegisterChangedListener(IChangedListener listener)
        {
            mListeners.Add(listener);
        }

        public void UnregisterChangedListener(IChangedListener listener)
        {
            mListeners.Remove(listener);
        }

        public bool IsDefaultZoomLevel(double zoomLevel)
        {
            return Math.Abs(zoomLevel - DEFAULT_ZOOM_LEVEL) < 0.001;
        }

        void SetZoomLevel(double zoomLevel)
        {
            mZoomLevel = zoomLevel;

            foreach (IChangedListener listener in mListeners.ToArray())
                listener.ZoomLevelChanged(zoomLevel);
        }

        class ZoomCommand : ICommand
        {
            internal ZoomCommand(Func<double, double> newLevel)
            {
                mNewLevel = newLevel;
            }

            event EventHandler ICommand.CanExecuteChanged { add { } remove { } }

            bool ICommand.CanExecute(object parameter)
            {
                return true;
            }

            void ICommand.Execute(object parameter)
            {
                Instance.SetZoomLevel(mNewLevel(Instance.mZoomLevel));
            }

            readonly Func<double, double> mNewLevel;
        }

        double mZoomLevel = DEFAULT_ZOOM_LEVEL;

        readonly List<IChangedListener> mListeners = new List<IChangedListener>();

        const double DEFAULT_ZOOM_LEVEL = 1.0;
        const double ZOOM_STEP = 0.1;
    }
}
