// Stand-in for the AppUiFramework UI toolkit: the zoom level of the windows and who listens to its changes.
using System;
using System.Collections.Generic;

namespace AppUiFramework
{
    public class ZoomHandler
    {
        public interface IChangedListener
        {
            void ZoomLevelChanged(double zoomLevel);
        }

        public static ZoomHandler Instance { get; } = new ZoomHandler();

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

        readonly List<IChangedListener> mListeners = new List<IChangedListener>();

        const double DEFAULT_ZOOM_LEVEL = 1.0;
    }
}
