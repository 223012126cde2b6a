// Stand-in for the AppUiFramework UI toolkit: the light or dark theme the application shows, and who follows its changes.
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Styling;

namespace AppUiFramework.Theme
{
    public static class AppTheme
    {
        public enum Name
        {
            Light,
            Dark
        }

        public interface IChangeListener
        {
            void OnAppThemeChanged(Name theme);
        }

        public static Name CurrentTheme
        {
            get
            {
                return Application.Current?.ActualThemeVariant == ThemeVariant.Dark ?
                    Name.Dark : Name.Light;
            }
        }

        public static void SwitchTheme(Name theme)
        {
            Application.Current.RequestedThemeVariant = theme == Name.Dark ? ThemeVariant.Dark : ThemeVariant.Light;
            ThemeBrushes.UpdateColors();
        }

        public static void AddChangeListener(IChangeListener listener)
        {
            if (mListeners.Count == 0 && Application.Current != null)
                Application.Current.ActualThemeVariantChanged += Application_ThemeChanged;

            mListeners.Add(listener);
        }

        public static void RemoveChangeListener(IChangeListener listener)
        {
            mListeners.Remove(listener);
        }

        static void Application_ThemeChanged(object sender, EventArgs e)
        {
            foreach (IChangeListener listener in new List<IChangeListener>(mListeners))
                listener.OnAppThemeChanged(CurrentTheme);
        }

        static readonly List<IChangeListener> mListeners = new List<IChangeListener>();
    }
}
