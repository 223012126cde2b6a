/*
 * Maps a merge request status to the colour, icon and localized label shown in a status badge.
 * Colour and icon tint both come from one theme brush per status, so they agree. GetBadgeWidth
 * measures a badge for every status value and returns the widest, so a fixed-width column can hold
 * any badge. GetHealthIcon separately maps conflict health to a red or amber icon.
 */
using Avalonia.Controls.Documents;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Theme;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest
{
    internal static class MergeRequestStatusVisuals
    {
        /// <summary>
        /// Sets colour, icon and text from the same status in one call.
        /// </summary>
        internal static void UpdateBadgeStatus(BadgePanel badge, MergeRequestStatus status)
        {
            badge.Color = GetColor(status);
            badge.Icon = GetIcon(status);
            badge.Text = GetText(status);
        }

        internal static Color GetColor(MergeRequestStatus status)
        {
            return ThemeBrushes.GetBrushColor(GetBrush(status));
        }

        /// <summary>
        /// Each of the four known statuses tints its image with the brush from GetBrush; any other
        /// value gets the untinted unknown-status image.
        /// </summary>
        internal static IImage GetIcon(MergeRequestStatus status)
        {
            ThemeBrushes.Name brushName = GetBrush(status);

            return status == MergeRequestStatus.Open ?
                PlasticImages.GetImage(PlasticImages.Name.StatusOpen, brushName) :
                status == MergeRequestStatus.Closed ?
                    PlasticImages.GetImage(PlasticImages.Name.StatusClosed, brushName) :
                    status == MergeRequestStatus.InReview ?
                        PlasticImages.GetImage(PlasticImages.Name.StatusInReview, brushName) :
                        status == MergeRequestStatus.Merged ?
                            PlasticImages.GetImage(PlasticImages.Name.StatusMerged, brushName) :
                            PlasticImages.GetImage(PlasticImages.Name.StatusUnknown);
        }

        /// <summary>
        /// Only the two conflict levels produce an icon; every other health value yields null, so
        /// callers must handle a missing image.
        /// </summary>
        internal static IImage GetHealthIcon(MergeRequestHealth.Status health)
        {
            if (health == MergeRequestHealth.Status.WillConflict)
                return PlasticImages.GetImage(
                    PlasticImages.Name.MergeRequestRed,
                    ThemeBrushes.Name.MergeRequestRed);

            if (health == MergeRequestHealth.Status.MostLikelyConflicts)
                return PlasticImages.GetImage(
                    PlasticImages.Name.MergeRequestAmber,
                    ThemeBrushes.Name.MergeRequestAmber);

            return null;
        }

        /// <summary>
        /// A status outside the four known ones gets an empty label.
        /// </summary>
        internal static string GetText(MergeRequestStatus status)
        {
            return status == MergeRequestStatus.Open ?
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestOpenStatus) :
                status == MergeRequestStatus.Closed ?
                    PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestClosedStatus) :
                    status == MergeRequestStatus.InReview ?
                            PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestInReviewStatus) :
                            status == MergeRequestStatus.Merged ?
                                PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestMergedStatus) :
                                string.Empty;
        }

        /// <summary>
        /// Each badge is measured with unlimited space, so DesiredSize is its natural width, and
        /// the largest width is rounded up. For example, widths of 58.3 and 71.6 give 72.
        /// </summary>
        internal static double GetBadgeWidth()
        {
            double result = 0;
            foreach (MergeRequestStatus status in System.Enum.GetValues(typeof(MergeRequestStatus)))
            {
                BadgePanel badge = new BadgePanel();
                // The label font is set before measuring because the width of the text depends on
                // it.
                TextElement.SetFontFamily(badge, ThemeFontFamilies.GetFontFamily(ThemeFontFamilies.Name.Label));
                UpdateBadgeStatus(badge, status);

                badge.Measure(Avalonia.Size.Infinity);
                result = global::System.Math.Max(result, badge.DesiredSize.Width);
            }

            return global::System.Math.Ceiling(result);
        }

        /// <summary>
        /// Closed maps to red, InReview to amber and Merged to blue; Open and any other value fall
        /// through to green.
        /// </summary>
        static ThemeBrushes.Name GetBrush(MergeRequestStatus status)
        {
            return status == MergeRequestStatus.Closed ?
                ThemeBrushes.Name.MergeRequestRed :
                status == MergeRequestStatus.InReview ?
                    ThemeBrushes.Name.MergeRequestAmber :
                    status == MergeRequestStatus.Merged ?
                        ThemeBrushes.Name.MergeRequestBlue :
                        ThemeBrushes.Name.MergeRequestGreen;
        }
    }
}
