// Stand-in for the AppUiFramework images: every image is a blank placeholder of the requested kind.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

using AppUiFramework.Theme;

namespace AppUiFramework
{
    public static class PlasticImages
    {
        public static IImage GetImage(Name name)
        {
            return BlankImage;
        }

        public static IImage GetImage(Name name, ThemeBrushes.Name tint)
        {
            return BlankImage;
        }

        public static IImage GetDirectoryIcon()
        {
            return BlankImage;
        }

        public static IImage GetFileIcon(string path)
        {
            return BlankImage;
        }

        public static IImage GetBrowseRepositoryDirectoryIcon()
        {
            return BlankImage;
        }

        public static IImage GetBrowseRepositoryFileIcon(string name)
        {
            return BlankImage;
        }

        public static IImage GetIgnoredDirectoryIcon()
        {
            return BlankImage;
        }

        public static IImage GetDeletedDirectoryIcon()
        {
            return BlankImage;
        }

        public static IImage GetCheckedOutDirectoryIcon()
        {
            return BlankImage;
        }

        public static IImage GetControlledDirectoryIcon()
        {
            return BlankImage;
        }

        public static IImage GetNotOnDiskDirectoryIcon()
        {
            return BlankImage;
        }

        public static IImage GetIgnoredFileIcon(string path)
        {
            return BlankImage;
        }

        public static IImage GetDeletedFileIcon(string path)
        {
            return BlankImage;
        }

        public static IImage GetCheckedOutFileIcon(string path)
        {
            return BlankImage;
        }

        public static IImage GetChangedFileIcon(string path)
        {
            return BlankImage;
        }

        public static IImage GetOutOfDateFileIcon(string path)
        {
            return BlankImage;
        }

        public static IImage GetControlledFileIcon(string path)
        {
            return BlankImage;
        }

        public static IImage GetNotOnDiskFileIcon(string path)
        {
            return BlankImage;
        }

        public static IImage GetSemiTransparentIcon(IImage icon)
        {
            return icon;
        }

        public static IImage GetCurrentBottomRightIcon(IImage icon)
        {
            return icon;
        }

        public static IImage GetOkIcon(IImage icon)
        {
            return icon;
        }

        public static IImage GetNotOnDiskIcon(IImage icon)
        {
            return icon;
        }

        public static IImage GetXlinkIcon(IImage icon)
        {
            return icon;
        }

        public static IImage GetPendingChangesOverlayIcon(IImage icon)
        {
            return icon;
        }

        public static IImage GetWorkspaceIcon(bool bIsCurrent, bool bIsDynamic, ThemeBrushes.Name tint)
        {
            return BlankImage;
        }

        public static WindowIcon GetApplicationWindowIcon()
        {
            if (mApplicationWindowIcon == null)
            {
                mApplicationWindowIcon = new WindowIcon(new WriteableBitmap(
                    new PixelSize(ICON_SIZE, ICON_SIZE), new Vector(96, 96),
                    PixelFormat.Bgra8888, AlphaFormat.Premul));
            }

            return mApplicationWindowIcon;
        }

        static IImage BlankImage { get; } = new DrawingImage(
            new GeometryDrawing
            {
                Geometry = new RectangleGeometry(new Rect(0, 0, ICON_SIZE, ICON_SIZE)),
                Brush = Brushes.Transparent
            });

        public enum Name
        {
            ActionAddSign,
            ActionClose,
            ActionClosePanel16x16,
            ActionDelete,
            ActionDialogClose,
            ActionOpen,
            ActionOtherOptions,
            ActionRefresh,
            ActionRename,
            ActionZero,
            ActionZoomIn,
            ActionZoomNormal,
            ActionZoomOut,
            AddedCategory,
            AdvancedBlueMenu16,
            ApplyButton16,
            ArcRemove,
            ArrowDown,
            ArrowLeft,
            ArrowLeftBig,
            ArrowMoveSmall,
            ArrowRight,
            ArrowUp,
            AttributeAssigned,
            BackArrow,
            BigWarnYellowTriangle,
            BookmarkDelete,
            BookmarkDownload,
            Branch,
            BranchDefault,
            BranchHideSmall,
            ButtonEditPyramid,
            ButtonRefresh,
            ButtonRefresh16,
            ButtonRefreshBlack,
            Cancel_16,
            CategoryError,
            ChangedCategory,
            Changeset,
            ChangesetBranch32,
            Check,
            Checked_16x16,
            Close,
            CloseBig,
            ClosedMergeRequest20,
            CloudDefaultIcon,
            CmdRefreshActivated,
            CodeEditor,
            CodeReview,
            CodeReview16,
            CodeReviewReviewed16,
            CodeReviewReworkRequired16,
            CodeReviewUnderReview16,
            CommentHistory,
            ContextMenuWindow,
            CopyIcon,
            CopyToClipboard,
            DateFilterCalendar,
            Delete,
            DeleteAttribute,
            DeleteUser,
            DeletedCategory,
            DialogCheckin,
            Diff,
            DiffAndMerge,
            DiffOptions,
            DiffTools,
            Difference_Added,
            Difference_Deleted,
            Difference_Empty,
            Difference_Moved,
            Difference_Renamed,
            DotGreenCheckBox16,
            DotWarnIcon16,
            DraftMergeRequest16,
            DropDownArrow,
            DynamicWorkspace,
            EditAttribute,
            EmptyChanges,
            EmptyOrganization,
            EmptyOrganizationDark,
            EmptyRepository,
            EmptyRepositoryListGluonDark,
            EmptyRepositoryListGluonLight,
            EmptyState,
            EmptyViewFilter,
            EmptyWorkspacesViewDark,
            EmptyWorkspacesViewLight,
            EnterpriseDefaultIcon,
            EntryChanged,
            EntryCreated,
            EntryDeleted,
            EntryMoved,
            ErrorCircle16,
            ErrorState,
            Error_16x16,
            ExitMark,
            FindInFiles,
            FindInFilesSearch,
            Gear,
            Help,
            HelpAction,
            HelpIcon,
            HelpLink,
            HistoryClose,
            HistoryRevision,
            HistoryRevisionDeleted,
            HistoryRevisionMoved,
            IcoAttributes,
            IcoClose17,
            IcoCopyToClipboard18,
            IcoRefreshAlt,
            IconAddNewRepo,
            IconBranch,
            IconCheck,
            IconCircledCross,
            IconCircledTick,
            IconClean,
            IconCopy,
            IconCurrentState,
            IconDownloadRepository,
            IconHiddenChangesetsChecked,
            IconHiddenChangesetsUnchecked,
            IconMainMenuContents,
            IconMergedLinkBig,
            IconMethodCircle,
            IconMethodCircleAdded,
            IconMethodCircleAddedLine,
            IconMethodCircleChanged,
            IconMethodCircleChangedLine,
            IconMethodCircleDeleted,
            IconMethodCircleDotted,
            IconMethodCircleLine,
            IconMethodCircleMoved,
            IconMethodCircleMovedLine,
            IconPlus,
            IconSettings,
            IconTabMenu,
            IconZoomIn,
            IconZoomOut,
            IgnoredCategory,
            ImageDeleted,
            IncomingChanges,
            Info,
            Info16,
            InfoEditIcon,
            Info_16x16,
            Information,
            InformationHelp,
            InformationPngIcon,
            Install,
            IntegrationsServer,
            IssueTrackerPreferences,
            Label,
            ListChangeElement,
            ListRefactoringsElement,
            ListView,
            LocalWorkspaceIcon,
            Lock,
            Main,
            MergeRequestAmber,
            MergeRequestRed,
            MergeTools,
            MergedCategory,
            MergedMerge16,
            MovedCategory,
            No,
            None,
            NotificationBarInfo,
            NotificationBarWarning,
            NotificationInfo,
            OpenExplorerBrowser,
            OpenMergeRequest16,
            Options,
            OptionsBg,
            OtherOptions,
            Overlay_CheckedOut,
            Overlay_Locked,
            PencilIcon,
            PlasticLogo,
            ProjectTypeUnity,
            RefreshAction,
            RefreshSmall,
            RefreshView,
            Remove,
            Rename,
            ReplicaChProblem,
            RepositoryIcon,
            RepositoryNotCurrentOk,
            ReviewBranch16,
            ReviewRepository16,
            SearchCloud,
            SecurityMember,
            Settings,
            SettingsButton,
            ShelveAndSwitch,
            SignInSSOIcon,
            SignInWithEmailIcon,
            SignInWithGoogleIcon,
            SignInWithUnityIcon,
            SortDown,
            SortUp,
            StackTraceWarning,
            Star,
            StatusBarMessageError,
            StatusBarMessageInfo,
            StatusBarMessageSuccess,
            StatusBarMessageWarning,
            StatusClosed,
            StatusCloud,
            StatusDehydrated,
            StatusError,
            StatusForbidden,
            StatusInReview,
            StatusMerged,
            StatusOpen,
            StatusOutdated,
            StatusUnknown,
            ThreeDotsMenu,
            TreeView,
            TypeUser,
            UnityProjectAdmin,
            UpToDate,
            UrlLink,
            UserProfile,
            UsersGroup,
            UsrGroup,
            UsrOwner,
            UsrUser,
            Warn16,
            WarnWithCircle,
            Warning_16x16,
            WorkspaceExplorerBig,
            WorkspaceLocal,
            button_cancel,
            diff,
            undockworkspace_over
        }

        static WindowIcon mApplicationWindowIcon;

        const int ICON_SIZE = 16;
    }
}
