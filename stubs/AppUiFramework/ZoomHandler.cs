// Stand-in for the AppUiFramework UI toolkit: the zoom level of the windows, its zoom in, out and reset commands, and who listens to its changes.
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
        public static ICommand ZoomOutCommand { get; } = new ZoomCommand(level => Math.Max(MIN_ZOOM_LEVEL, level - ZOOM_STEP));
        public static ICommand ZoomResetCommand { get; } = new ZoomCommand(level => DEFAULT_ZOOM_LEVEL);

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

            foreach (IChangedListener listener in new List<IChangedListener>(mListeners))
                listener.ZoomLevelChanged(zoomLevel);
        }

        class ZoomCommand : ICommand
        {
            internal ZoomCommand(Func<double, double> nextZoomLevel)
            {
                mNextZoomLevel = nextZoomLevel;
            }

            event EventHandler ICommand.CanExecuteChanged { add { } remove { } }

            bool ICommand.CanExecute(object parameter)
            {
                return true;
            }

            void ICommand.Execute(object parameter)
            {
                Instance.SetZoomLevel(mNextZoomLevel(Instance.mZoomLevel));
            }

            readonly Func<double, double> mNextZoomLevel;
        }

        double mZoomLevel = DEFAULT_ZOOM_LEVEL;

        readonly List<IChangedListener> mListeners = new List<IChangedListener>();

        const double DEFAULT_ZOOM_LEVEL = 1.0;
        const double MIN_ZOOM_LEVEL = 0.5;
        const double ZOOM_STEP = 0.1;
    }
}
