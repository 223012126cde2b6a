/*
 * Builds an expandable card for one group of merge conflicts in the outline. The header button
 * shows the group's header text, initials images for the source and destination differences, and a
 * colored status strip; below it sits a hidden list with one ConflictItem per conflict. Clicking
 * the header toggles the list and makes the group's first conflict current, and releasing the
 * pointer over the list does the same. Handlers are attached the first time DataContext becomes a
 * ConflictContainer, which also refreshes the text, list and strip; any other DataContext, null
 * included, detaches them. List containers are styled when prepared, and their ConflictItem
 * handlers are removed when cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using XDiffGui.Semantic;
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.CM.SemanticMerge.Gui.Controller;
using SemanticMergeAvalonia.Outline;
using SemanticMergeAvalonia.Merge;
using SemanticMergeAvalonia.ToolBar;

namespace SemanticMergeAvalonia.Outline
{
    class PendingConflictsItem : Border, PendingConflictsItem.IDetails
    {
        /// <summary>
        /// Lets an owner collapse, expand or query each card without the concrete type; the
        /// explicit implementations below forward to the private methods or to the container.
        /// </summary>
        internal interface IDetails
        {
            void Collapse();
            void Expand();
            bool HasUnsolvedConflicts();
        }

        /// <summary>
        /// Collaborators are stored before BuildComponents because building reads
        /// mConflictContainer and the data template captures the other fields. No handlers are
        /// attached here; that waits for OnDataContextChanged.
        /// </summary>
        internal PendingConflictsItem(
            Window window,
            ConflictContainer conflictContainer,
            IConflictResolver conflictResolver,
            SemanticToolInfo toolInfo,
            IHeaderPrinter headerPrinter,
            IDifferencesExecutor diffExecutor,
            ICurrentConflictUpdater currentConflictUpdater,
            IMoveExplanationCalculator moveExplanationCalculator)
        {
            mWindow = window;
            mConflictContainer = conflictContainer;
            mConflictResolver = conflictResolver;
            mToolInfo = toolInfo;
            mHeaderPrinter = headerPrinter;
            mDiffExecutor = diffExecutor;
            mCurrentConflictUpdater = currentConflictUpdater;
            mMoveExplanationCalculator = moveExplanationCalculator;

            BuildComponents();
        }

        /// <summary>
        /// The flag is cleared so the next DataContext change to a ConflictContainer attaches the
        /// handlers again.
        /// </summary>
        internal void UnsetEvents()
        {
            mAreEventsSet = false;
            mEventExceptionsCatcher.UnsetPointerReleasedEvent(mConflictDetails, ConflictDetails_PointerReleased);
            mEventExceptionsCatcher.UnsetClickEvent(mConflictHeaderButton, ConflictHeaderButton_Click);
            mEventExceptionsCatcher.UnsetContainerPreparedEvent(mConflictsList, ConflictsList_ContainerPrepared);
            mEventExceptionsCatcher.UnsetContainerClearingEvent(mConflictsList, ConflictsList_ContainerClearing);
        }

        void IDetails.Collapse()
        {
            Collapse();
        }

        void IDetails.Expand()
        {
            Expand();
        }

        bool IDetails.HasUnsolvedConflicts()
        {
            return mConflictContainer.HasUnsolvedConflicts();
        }

        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);

            if (!(DataContext is ConflictContainer conflictContainer))
            {
                UnsetEvents();
                return;
            }

            // The flag stops a second subscription, which would run the click handler twice per
            // click, collapsing and then re-expanding the card.
            if (!mAreEventsSet)
                SetEvents();
            // The container is replaced before ConflictUpdated so the refresh reads the new group.
            mConflictContainer = conflictContainer;
            ConflictUpdated();
        }

        /// <summary>
        /// A collapsed header rounds all its corners. An expanded one rounds only the top so it
        /// joins the list below, and the strip follows the same pattern on its right side.
        /// </summary>
        void Collapse()
        {
            mConflictHeaderText.FontWeight = FontWeight.Normal;
            mConflictDetails.IsVisible = false;
            mConflictHeaderButton.CornerRadius = ThemeCornerRadius.GetCornerRadius(
                ThemeCornerRadius.Name.Medium);
            mConflictHeaderMarker.CornerRadius = ThemeCornerRadius.GetCornerRadius(
                ThemeCornerRadius.Name.MediumRight);
        }

        void Expand()
        {
            mConflictHeaderText.FontWeight = FontWeight.SemiBold;
            mConflictDetails.IsVisible = true;
            mConflictHeaderButton.CornerRadius = ThemeCornerRadius.GetCornerRadius(
                ThemeCornerRadius.Name.MediumTop);
            mConflictHeaderMarker.CornerRadius = ThemeCornerRadius.GetCornerRadius(
                ThemeCornerRadius.Name.MediumTopRight);
        }

        /// <summary>
        /// Refreshes only the text, list source and strip color; the expanded state is kept.
        /// </summary>
        void ConflictUpdated()
        {
            mConflictHeaderText.Text = mConflictContainer.Header;
            mConflictsList.ItemsSource = mConflictContainer.ConflictList;
            mConflictHeaderMarker.Background = GetConflictMarkerBrush();
        }

        /// <summary>
        /// Picks one of three strip colors: mixed resolved and unsolved conflicts, only unsolved
        /// ones, or otherwise the resolved color. For example, two resolved and one unsolved
        /// conflict take the first branch.
        /// </summary>
        IBrush GetConflictMarkerBrush()
        {
            if (mConflictContainer.HasResolvedConflicts() &&
                mConflictContainer.HasUnsolvedConflicts())
                return ThemeBrushes.GetBrush(ThemeBrushes.Name.SeparatorLight);
            else if (mConflictContainer.HasUnsolvedConflicts())
                return ThemeBrushes.GetBrush(ThemeBrushes.Name.DiffConflictMarker);
            else
                return ThemeBrushes.GetBrush(ThemeBrushes.Name.DiffResolveMarker);
        }

        /// <summary>
        /// Every conflict except the last gets a one-pixel bottom separator and doubled bottom
        /// padding. With three conflicts, indices 0 and 1 get the separator and index 2 does not.
        /// IndexOf returns the first match, so a conflict missing from the list (-1) is styled as a
        /// non-last item.
        /// </summary>
        void ConfigureContainer(ListBoxItem container, Conflict conflict)
        {
            container.BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.ListItemSeparator);
            container.Margin = new Thickness(0);

            IList<Conflict> conflicts = mConflictContainer.ConflictList;
            if (conflicts.IndexOf(conflict) != conflicts.Count - 1)
            {
                container.BorderThickness = new Thickness(0, 0, 0, 1);
                container.Padding = AppUiFramework.ControlBuilder.Margin.DefaultBottom * 2;
            }
            else
            {
                container.BorderThickness = new Thickness(0, 0, 0, 0);
                container.Padding = AppUiFramework.ControlBuilder.Margin.DefaultBottom;
            }
        }

        /// <summary>
        /// Ignores which conflict was clicked: the first one in the group always becomes current,
        /// and an empty group does nothing.
        /// </summary>
        void FocusConflict()
        {
            if (mConflictContainer.ConflictList.Count == 0)
                return;

            mCurrentConflictUpdater.SetCurrentConflict(mConflictContainer.ConflictList[0]);
        }

        void ConflictDetails_PointerReleased(object sender, PointerReleasedEventArgs e)
        {
            FocusConflict();
        }

        /// <summary>
        /// A header click both toggles the list and moves to the group's first conflict.
        /// </summary>
        void ConflictHeaderButton_Click(object sender, RoutedEventArgs e)
        {
            if (mConflictDetails.IsVisible)
                Collapse();
            else
                Expand();

            FocusConflict();
        }

        /// <summary>
        /// Runs when the ListBox removes or recycles a container; the ConflictItem built by the
        /// data template is found below it (not counting the container itself) and its handlers are
        /// removed.
        /// </summary>
        void ConflictsList_ContainerClearing(
            object sender, ContainerClearingEventArgs e)
        {
            if (!(e.Container is ListBoxItem container))
                return;

            ConflictItem conflictItem =
                container.FindDescendantOfType<ConflictItem>(false);
            conflictItem?.UnsetEvents();
        }

        /// <summary>
        /// The flat class is applied to every ListBoxItem, but only containers holding a Conflict
        /// get the separator layout.
        /// </summary>
        void ConflictsList_ContainerPrepared(object sender, ContainerPreparedEventArgs e)
        {
            if (!(e.Container is ListBoxItem container))
                return;

            ListBoxItems.SetFlatClass(container);

            if (!(e.Container.DataContext is Conflict conflict))
                return;
            ConfigureContainer(container, conflict);
        }

        /// <summary>
        /// BuildConflictHeader must run before the button is built because it assigns the header
        /// text and strip fields used later. The details list starts hidden, so the card opens
        /// collapsed.
        /// </summary>
        void BuildComponents()
        {
            CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.Medium);
            BoxShadow = ThemeBoxShadows.GetBoxShadows(ThemeBoxShadows.Name.Medium);
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.ListViewBackground);

            Panel conflictHeader = BuildConflictHeader();

            // The button is created with empty text and then given the header panel as content;
            // stretching in both directions makes the whole header width clickable.
            mConflictHeaderButton = Buttons.CreatePrimaryButton(string.Empty);
            mConflictHeaderButton.Cursor = Cursors.Hand;
            mConflictHeaderButton.Margin = new Thickness(0);
            mConflictHeaderButton.Padding = new Thickness(0);
            mConflictHeaderButton.HorizontalAlignment = HorizontalAlignment.Stretch;
            mConflictHeaderButton.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            mConflictHeaderButton.VerticalContentAlignment = VerticalAlignment.Stretch;
            mConflictHeaderButton.VerticalAlignment = VerticalAlignment.Stretch;
            mConflictHeaderButton.BorderThickness = new Thickness(0);
            mConflictHeaderButton.Content = conflictHeader;

            mConflictDetails = BuildConflictDetails();
            mConflictDetails.IsVisible = false;

            DockPanel dockPanel = new DockPanel();
            // AddChildren takes five slots; here only the first holds the header button and the
            // third holds the details list.
            dockPanel.AddChildren(
                mConflictHeaderButton, null,
                mConflictDetails, null, null);

            Child = dockPanel;

            Margin = new Thickness(10, 5);
        }

        Panel BuildConflictHeader()
        {
            // Reads mConflictContainer, so the constructor must assign it before building.
            mConflictHeaderText = TextBlocks.CreateTextBlock(mConflictContainer.Header);
            mConflictHeaderText.TextWrapping = TextWrapping.WrapWithOverflow;
            mConflictHeaderText.VerticalAlignment = VerticalAlignment.Center;
            mConflictHeaderText.Margin = AppUiFramework.ControlBuilder.Margin.DefaultVertical;
            mConflictHeaderText.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.TextFg2);
            mConflictHeaderText.FontWeight = FontWeight.SemiBold;

            // Source-side images sit to the left of the text; destination-side images and the
            // status strip sit to its right.
            Panel srcImages = BuildDiffImages(
                mConflictContainer.ConflictList.Select(x => x.SrcDiff));
            srcImages.Margin = AppUiFramework.ControlBuilder.Margin.DefaultHorizontal * 2;

            Panel dstImages = BuildDiffImages(
                mConflictContainer.ConflictList.Select(x => x.DstDiff));
            dstImages.Margin = AppUiFramework.ControlBuilder.Margin.DefaultHorizontal * 2;

            mConflictHeaderMarker = new Border();
            mConflictHeaderMarker.Width = MARKER_WIDTH;
            // Only the bottom-right corner is rounded until Collapse or Expand applies a theme
            // radius.
            mConflictHeaderMarker.CornerRadius = new CornerRadius(0, 0, 4, 0);
            mConflictHeaderMarker.Background = GetConflictMarkerBrush();

            DockPanel dockPanel = new DockPanel();
            dockPanel.AddChildren(
                null,
                new Control[] { srcImages },
                mConflictHeaderText,
                new Control[] { dstImages, mConflictHeaderMarker },
                null);
            return dockPanel;
        }

        Panel BuildDiffImages(IEnumerable<Difference> diffs)
        {
            // Distinct gives one icon per initials image. For example, three source differences
            // that map to two distinct images produce two icons.
            IEnumerable<PlasticImages.Name> initialsImages = diffs.Select(
                diff => DifferenceHelper.GetDiffInitialsImage(diff)).
                Distinct();

            StackPanel panel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Spacing = 3,
            };

            foreach (PlasticImages.Name initialsImage in initialsImages)
            {
                var image = Images.CreateImage(
                    PlasticImages.GetImage(initialsImage), IMAGE_SIZE);
                panel.Children.Add(image);
            }

            return panel;
        }

        Control BuildConflictDetails()
        {
            mConflictsList = new ListBox()
            {
                BorderThickness = new Thickness(0),
                Margin = AppUiFramework.ControlBuilder.Margin.DefaultBottom,
                Background = Brushes.Transparent,
            };

            // Builds a new ConflictItem for each conflict, passing the collaborators captured from
            // this card. The second argument enables recycling, so a built item may be reused for
            // another conflict; the clearing handler removes its handlers.
            mConflictsList.DataTemplates.Add(
                new FuncDataTemplate<Conflict>(
                    (conflict, scope) => new ConflictItem(
                        mWindow, conflict, mMoveExplanationCalculator,
                        mConflictResolver, mToolInfo, mHeaderPrinter,
                        mDiffExecutor),
                    true));

            // Binds the list to the group given at construction; ConflictUpdated rebinds it when
            // the DataContext changes.
            mConflictsList.ItemsSource = mConflictContainer.ConflictList;

            return mConflictsList;
        }

        void SetEvents()
        {
            mAreEventsSet = true;
            mEventExceptionsCatcher.SetClickEvent(
                mConflictHeaderButton, ConflictHeaderButton_Click);
            mEventExceptionsCatcher.SetPointerReleasedEvent(
                mConflictDetails, ConflictDetails_PointerReleased);
            mEventExceptionsCatcher.SetContainerPreparedEvent(
                mConflictsList, ConflictsList_ContainerPrepared);
            mEventExceptionsCatcher.SetContainerClearingEvent(
                mConflictsList, ConflictsList_ContainerClearing);
        }

        /// <summary>
        /// These fields are assigned during building rather than in the constructor body, so they
        /// are not readonly.
        /// </summary>
        bool mAreEventsSet = false;
        TextBlock mConflictHeaderText;
        Control mConflictDetails;
        ListBox mConflictsList;
        ConflictContainer mConflictContainer;
        Border mConflictHeaderMarker;
        Button mConflictHeaderButton;

        readonly Window mWindow;
        readonly SemanticToolInfo mToolInfo;
        readonly IHeaderPrinter mHeaderPrinter;
        readonly IDifferencesExecutor mDiffExecutor;
        readonly ICurrentConflictUpdater mCurrentConflictUpdater;
        readonly IConflictResolver mConflictResolver;
        readonly IMoveExplanationCalculator mMoveExplanationCalculator;
        /// <summary>
        /// A single catcher instance is shared by SetEvents and UnsetEvents, so the handlers
        /// attached through it are the same ones removed through it.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();

        /// <summary>
        /// IMAGE_SIZE is the size of each initials icon; MARKER_WIDTH is the width of the status
        /// strip in the header.
        /// </summary>
        const double IMAGE_SIZE = 16;
        const double MARKER_WIDTH = 5;
    }
}
