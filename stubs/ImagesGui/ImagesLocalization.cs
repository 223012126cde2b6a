// Stand-in for the ImagesGui localization resources: English text made from the name's words.
using PlasticGui;

namespace ImagesGui
{
    public static class ImagesLocalization
    {
        public static string GetString(Name name)
        {
            return TextFromName.Build(name.ToString());
        }

        public static string GetString(Name name, params object[] args)
        {
            return TextFromName.Build(name.ToString(), args);
        }

        public enum Name
        {
            Difference,
            DisplayResolution,
            Format,
            GeneratingDifferences,
            HideProperties,
            ImageDiffWindowTitle,
            LoadingChanges,
            OnionSkin,
            OnionSkinOpacity,
            ShowProperties,
            SideBySide,
            Size,
            Swipe,
            ZoomInButtonTooltip,
            ZoomOriginalSizeButtonTooltip,
            ZoomOutButtonTooltip,
            ZoomToFitButtonTooltip
        }
    }
}
