// Stand-in for the AppUiFramework UI toolkit: the theme's brushes, one per name, coloured by what the name says it is;
// the dark theme inverts their lightness, and a theme switch recolours the brushes already given out.
using System;
using System.Collections.Generic;

using Avalonia.Media;

namespace AppUiFramework.Theme
{
    public static class ThemeBrushes
    {
        public static IBrush GetBrush(Name name)
        {
            if (!mBrushes.TryGetValue(name, out IBrush result))
            {
                result = new SolidColorBrush(GetBrushColor(name));
                mBrushes[name] = result;
            }

            return result;
        }

        public static Color GetBrushColor(Name name)
        {
            Color color = GetLightColor(name);

            if (AppTheme.CurrentTheme == AppTheme.Name.Light)
                return color;

            HslColor hsl = color.ToHsl();
            return HslColor.ToRgb(hsl.H, hsl.S, DARK_MIN_LIGHTNESS + DARK_LIGHTNESS_RANGE * (1 - hsl.L), hsl.A);
        }

        public static void UpdateColors()
        {
            foreach (KeyValuePair<Name, IBrush> brush in mBrushes)
                ((SolidColorBrush)brush.Value).Color = GetBrushColor(brush.Key);
        }

        static Color GetLightColor(Name name)
        {
            string text = name.ToString();

            if (text == "Transparent")
                return Colors.Transparent;

            foreach (KeyValuePair<string, string> rule in mColorRules)
            {
                if (text.Contains(rule.Key, StringComparison.OrdinalIgnoreCase))
                    return Color.Parse(rule.Value);
            }

            return Color.Parse(DEFAULT_COLOR);
        }

        public enum Name
        {
            AccentColor,
            AccentIconControl,
            Active,
            AlertBackground,
            AlternateChangeForeground,
            AnnotateHighlightSelectedLineBackground,
            Background,
            BackgroundLayer1,
            BackgroundQuaternary,
            BackgroundRegionAlternate,
            BannerBackground,
            Border,
            BorderColor,
            BorderControlBrush,
            BrushA,
            ButtonBorder,
            ButtonPrimaryDisabled,
            ButtonPrimaryForeground,
            ButtonsForeground,
            CellNameText,
            ClockBottomBackground,
            ColorText,
            ColorTextForeground,
            CommentBorder,
            CommonBackground,
            ControlBackground,
            ControlBorderThinColor,
            Control_Background_Error,
            Control_Background_Warning,
            Control_Line_Default,
            ControlsBackground,
            DarkGrayBackground,
            DarkGrayForeground,
            Default,
            DeletedRepName,
            DetailsHostBackground,
            DialogBackground,
            DialogWarningIconFill,
            DiffConflictMarker,
            DiffContentBackground,
            DiffDstEditorBackground,
            DiffHeader_Background,
            DiffIconHasActionsText,
            DiffIconShadow,
            DiffIconText,
            DiffLinkForeground,
            DiffResolveMarker,
            DiffText,
            DiffTextEditView,
            EditorBackground,
            EmailIconColor,
            EmptyState_Background,
            Enabled,
            Error,
            FgDetails,
            FgGroupboxText,
            FgTextAndControlsDisabled,
            FileMergeAreaBorder,
            FindBackground,
            FindTextBoxText,
            FindTextBoxTextDisable,
            ForegroundColor,
            ForegroundLowEmphasis,
            ForegroundPrimary,
            FormNarrowMessage,
            Gray80Foreground,
            GraySurfaceColor,
            Grey,
            GroupBorder,
            GroupDescriptionGlyph,
            HierarchyPanelBackground,
            Highlight,
            HighlightListItem,
            HistoryDetailsPanelBackground,
            Icon,
            IconApprovalConflictImportant,
            IconDefault,
            IconError,
            IconForeground,
            IconForegroundInverse,
            IconMerged,
            IconSuccess,
            IconWarning,
            ImagesMask,
            Info,
            InfoNotificationBackground,
            InfoNotificationText,
            InputBgFocus,
            InputErrorBorder,
            LabelForeground,
            LabelText,
            LabelsText,
            Letter,
            Light,
            Light30,
            LineDifferencesMargin,
            ListItemSeparator,
            ListViewBackground,
            MainBackground,
            MainSeparatorDarker,
            MenuItemIconFg,
            MergeRequestAmber,
            MergeRequestBlue,
            MergeRequestGreen,
            MergeRequestRed,
            Merge_NoConflicts,
            Merge_NonAutomatic,
            MutedText,
            NormalRepName,
            NormalTextForeground,
            NotificationBackground,
            NotificationBarInfoBackground,
            NotificationBarInfoBorder,
            NotificationBarInfoIcon,
            NotificationBarWarningBackground,
            NotificationBarWarningBorder,
            NotificationBarWarningIcon,
            NotificationIconFg,
            NotificationText,
            OptionSelected,
            Panel,
            PanelBackground,
            PanelBorder,
            PanelHoverBorder,
            PanelTextDim,
            PanelTextNormal,
            PickableTextForeground,
            PopUpBackground,
            PopupTooltipBackground,
            PopupTooltipBorder,
            PreviewPanelBg,
            PrimaryBackground,
            PrimaryButtonForeground,
            PrimaryForeground,
            Red,
            RepositoriesList,
            ReviewBackground,
            ReviewBgLine,
            ReviewBgLineBorder,
            ReviewChangeIconColor,
            ReviewCommentBorder,
            ReviewCommentIconColor,
            ReviewForeground,
            ReviewHighlightedViewRowBackground,
            ReviewHoveredCommentBorder,
            ReviewNewCommentBackground,
            ReviewQuestionIconColor,
            ReviewSelectedCommentBorder,
            Secondary,
            SecondaryText,
            SelectedFrame,
            SelectionBorder,
            SeparatorLight,
            SmallText,
            SplitterBorderBrush,
            StatusBar,
            StatusBarError,
            StatusBarSuccess,
            StatusBarWarning,
            StatusWarning,
            Success,
            SuccessIcon,
            SupportiveText,
            Text,
            TextBoxForeground,
            TextBoxText,
            TextFg2,
            TextNeutral,
            TextSelectionBackground,
            TextViewBackground,
            Text_Description,
            Text_Disabled,
            Text_Normal,
            Text_Warning,
            ToolBarBackground,
            Toolbar,
            TooltipBackground,
            Transparent,
            UnityIcon,
            UpdateMergeNotificationButtonBg,
            UpdateMergeNotificationButtonBorder,
            VersionBackground,
            VersionBorder,
            Warning,
            WarningBackground,
            WarningIcon,
            WarningIconWhite,
            WhiteGrayBackground,
            WindowBackground
        }

        static readonly KeyValuePair<string, string>[] mColorRules = new KeyValuePair<string, string>[]
        {
            new KeyValuePair<string, string>("Background_Error", "#FDECEA"),
            new KeyValuePair<string, string>("Background_Warning", "#FFF4E0"),
            new KeyValuePair<string, string>("WarningBackground", "#FFF4E0"),
            new KeyValuePair<string, string>("Error", "#D32F2F"),
            new KeyValuePair<string, string>("Red", "#D32F2F"),
            new KeyValuePair<string, string>("Warning", "#E69500"),
            new KeyValuePair<string, string>("Amber", "#E69500"),
            new KeyValuePair<string, string>("Success", "#2E7D32"),
            new KeyValuePair<string, string>("Green", "#2E7D32"),
            new KeyValuePair<string, string>("InfoNotificationText", "#1E3A5F"),
            new KeyValuePair<string, string>("InfoNotification", "#E3EEFB"),
            new KeyValuePair<string, string>("NotificationText", "#FFFFFF"),
            new KeyValuePair<string, string>("NotificationBackground", "#1E6FD9"),
            new KeyValuePair<string, string>("Link", "#1E6FD9"),
            new KeyValuePair<string, string>("Accent", "#1E6FD9"),
            new KeyValuePair<string, string>("Active", "#1E6FD9"),
            new KeyValuePair<string, string>("Blue", "#1E6FD9"),
            new KeyValuePair<string, string>("Selection", "#CCE0FA"),
            new KeyValuePair<string, string>("Highlight", "#CCE0FA"),
            new KeyValuePair<string, string>("Disabled", "#A0A0A0"),
            new KeyValuePair<string, string>("StatusBar", "#EDEDED"),
            new KeyValuePair<string, string>("Border", "#D0D0D0"),
            new KeyValuePair<string, string>("Separator", "#D0D0D0"),
            new KeyValuePair<string, string>("Splitter", "#D0D0D0"),
            new KeyValuePair<string, string>("Background", "#FAFAFA"),
            new KeyValuePair<string, string>("Bg", "#FAFAFA"),
            new KeyValuePair<string, string>("Dim", "#707070"),
            new KeyValuePair<string, string>("Muted", "#707070"),
            new KeyValuePair<string, string>("SecondaryText", "#707070"),
            new KeyValuePair<string, string>("Secondary", "#FAFAFA"),
            new KeyValuePair<string, string>("Text", "#222222"),
            new KeyValuePair<string, string>("Foreground", "#222222"),
            new KeyValuePair<string, string>("Panel", "#FAFAFA"),
            new KeyValuePair<string, string>("List", "#FAFAFA"),
        };

        static readonly Dictionary<Name, IBrush> mBrushes = new Dictionary<Name, IBrush>();

        const string DEFAULT_COLOR = "#555555";
        const double DARK_MIN_LIGHTNESS = 0.1;
        const double DARK_LIGHTNESS_RANGE = 0.85;
    }
}
