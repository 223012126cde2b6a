/*
 * Draws one model row: an icon, the name with filter-text matches highlighted, a tooltip with the
 * full name, a hover-only "only/all" link and a selection checkbox. The row keeps no selection
 * state of its own: the checkbox, double taps and the link call back through IListOperations,
 * which updates the models and redraws realized rows through Redraw. Because containers are
 * recycled, OnDataContextChanged rebinds the row to each new model, or unhooks its events when the
 * data context is no longer a model.
 */
using System;

using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.Client.BaseCommands.LayoutFilters;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using AppUiFramework.ControlBuilder;
using static AppUiFramework.TextMatches;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.List;

internal class FilterListItem<TModel> : Border
    where TModel : IListFilterModel<TModel>
{
    public Button OnlyAllButton
    {
        get { return mOnlyAllButton; }
    }

    public CheckBox CheckBox
    {
        get { return mCheckBox; }
    }

    /// <summary>
    /// Operations the owning list provides; rows never change other rows directly.
    /// </summary>
    internal interface IListOperations
    {
        int Count { get; }

        void SelectAll();

        void SelectOnly(TModel model);

        void Select(TModel model);

        void Deselect(TModel model);

        bool MoveFocus(TModel model, NavigationDirection direction);

        bool IsOnlySelected(TModel model);
    }

    /// <summary>
    /// BuildComponents hooks events and builds the icon from this first model, then UpdateModel
    /// draws it.
    /// </summary>
    internal FilterListItem(
        TModel model,
        Func<string> fetchFilterText,
        IListOperations listOperations)
    {
        mModel = model;
        mFetchFilterText = fetchFilterText;
        mListOperations = listOperations;

        BuildComponents(model);

        UpdateModel(model);
    }

    /// <summary>
    /// Clearing the flag lets the next model data context hook the events again.
    /// </summary>
    internal void UnsetEvents()
    {
        mAreEventsSet = false;

        mEventExceptionsCatcher.UnsetClickEvent(mOnlyAllButton, OnlyAllButton_Click);
        mEventExceptionsCatcher.UnsetClickEvent(mCheckBox, CheckBox_Click);
        mEventExceptionsCatcher.UnsetDoubleTappedEvent(this, Item_DoubleTapped);
    }

    internal void UpdateModel(TModel model)
    {
        mModel = model;

        Redraw();
    }

    /// <summary>
    /// Filter text is fetched on each redraw so highlights follow the current search. Name runs are
    /// semi-bold for matches or when the model is current; tooltip runs are semi-bold only for
    /// matches.
    /// </summary>
    internal void Redraw()
    {
        mCheckBox.IsChecked = mModel.IsSelected;
        UpdateIconControl(mModel);

        mNameTextBlock.Inlines?.Clear();

        foreach (TextMatch token in TextMatches.Get(
                     mModel.DisplayName, mFetchFilterText.Invoke()))
        {
            var brush = token.Matches
                ? ThemeBrushes.GetBrush(ThemeBrushes.Name.TextBoxForeground)
                : ThemeBrushes.GetBrush(ThemeBrushes.Name.FgGroupboxText);

            var fontWeight = (mModel.IsCurrent || token.Matches)
                ? FontWeight.SemiBold
                : FontWeight.Normal;

            mNameTextBlock.Inlines?.Add(new Run(token.Text)
            {
                Foreground = brush,
                FontWeight = fontWeight
            });
        }

        mTooltipTextBlock.Inlines?.Clear();

        foreach (TextMatch token in TextMatches.Get(
                     mModel.FullName, mFetchFilterText.Invoke()))
        {
            var brush = (token.Matches)
                ? ThemeBrushes.GetBrush(ThemeBrushes.Name.TextBoxForeground)
                : ThemeBrushes.GetBrush(ThemeBrushes.Name.FgGroupboxText);

            var fontWeight = token.Matches
                ? FontWeight.SemiBold
                : FontWeight.Normal;

            mTooltipTextBlock.Inlines?.Add(new Run(token.Text)
            {
                Foreground = brush,
                FontWeight = fontWeight,
            });
        }

        // Reassigns the same tooltip block set in BuildComponents after its runs are rebuilt.
        ToolTip.SetTip(mNameTextBlock, mTooltipTextBlock);

        // Recomputed on every redraw because other rows' selection changes alter whether this one
        // is the only one selected.
        mOnlyAllTextBlock.Text = OnlyAllText(
            mListOperations.IsOnlySelected(mModel));
    }

    internal void SetFocus()
    {
        mCheckBox.Focus(NavigationMethod.Directional);
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);

        if (DataContext is not TModel model)
        {
            UnsetEvents();
            return;
        }

        if (!mAreEventsSet)
            SetEvents();

        UpdateModel(model);
    }

    /// <summary>
    /// The event is marked handled only when focus actually moved, so at either end of the list it
    /// keeps bubbling.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);

        if (e.Key != Key.Up && e.Key != Key.Down)
            return;

        NavigationDirection direction = e.Key == Key.Up
            ? NavigationDirection.Up
            : NavigationDirection.Down;

        if (!mListOperations.MoveFocus(mModel, direction))
            return;

        e.Handled = true;
    }

    protected override void OnPointerEntered(PointerEventArgs e)
    {
        base.OnPointerEntered(e);

        // Lists with zero or one model never show the link; otherwise its text is refreshed before
        // showing.
        if (mListOperations.Count <= 1)
            return;

        mOnlyAllTextBlock.Text = OnlyAllText(
            mListOperations.IsOnlySelected(mModel));

        mOnlyAllButton.IsVisible = true;
    }

    protected override void OnPointerExited(PointerEventArgs e)
    {
        base.OnPointerExited(e);

        mOnlyAllButton.IsVisible = false;
    }

    /// <summary>
    /// Reads the checkbox after it has already toggled; a null IsChecked counts as unchecked and
    /// deselects.
    /// </summary>
    void ToggleSelected()
    {
        if (mCheckBox.IsChecked == true)
        {
            mListOperations.Select(mModel);

            return;
        }

        mListOperations.Deselect(mModel);
    }

    void Item_DoubleTapped(object sender, RoutedEventArgs e)
    {
        // Negating a null IsChecked keeps it null, which ToggleSelected then treats as a deselect.
        mCheckBox.IsChecked = !mCheckBox.IsChecked;

        ToggleSelected();
    }

    void OnlyAllButton_Click(object sender, RoutedEventArgs e)
    {
        // If this row is already the only one selected, the link selects all; otherwise it selects
        // only this row.
        if (mListOperations.IsOnlySelected(mModel))
        {
            mListOperations.SelectAll();
            return;
        }

        mListOperations.SelectOnly(mModel);
    }

    void CheckBox_Click(object sender, RoutedEventArgs e)
    {
        ToggleSelected();
    }

    void BuildComponents(TModel model)
    {
        // The icon type is fixed by the first model; UpdateIconControl only updates it when a
        // later model matches the same type.
        mIcon = BuildIconControl(model);

        mCheckBox = Checkboxes.CreateCheckBox();
        mCheckBox.MinHeight = 28;

        mNameTextBlock = TextBlocks.CreateTextBlock();
        mNameTextBlock.TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis;
        mNameTextBlock.VerticalAlignment = VerticalAlignment.Center;
        mNameTextBlock.Margin = AppUiFramework.ControlBuilder.Margin.DefaultHorizontal;

        mTooltipTextBlock = TextBlocks.CreateTextBlock();
        ToolTip.SetTip(mNameTextBlock, mTooltipTextBlock);

        mOnlyAllTextBlock = TextBlocks.CreateTextBlock();

        mOnlyAllButton = Buttons.CreateLinkLabel(string.Empty);
        mOnlyAllButton.Content = mOnlyAllTextBlock;
        mOnlyAllButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultRight;
        mOnlyAllButton.IsVisible = false;
        mOnlyAllButton.Focusable = false;

        DockPanel panel = new DockPanel();
        panel.AddChildren(
            left: new Control[] { mIcon },
            right: new Control[] { mOnlyAllButton, mCheckBox },
            centerContent: mNameTextBlock);

        Background = Brushes.Transparent;
        VerticalAlignment = VerticalAlignment.Stretch;
        HorizontalAlignment = HorizontalAlignment.Stretch;
        Padding = AppUiFramework.ControlBuilder.Margin.DefaultHorizontal * 2;
        Child = panel;

        // Events are hooked here, so mAreEventsSet is already true when the first model data
        // context arrives.
        SetEvents();
    }

    /// <summary>
    /// Branch models get a fixed-size image, user models an avatar, and other types no icon.
    /// </summary>
    Control BuildIconControl(TModel model)
    {
        if (model is BranchFilterModel)
        {
            Image image = Images.CreateImage(
                FilterListItem<TModel>.GetIcon());
            image.Width = image.Height = ICON_SIZE;
            return image;
        }

        if (model is UserFilterModel)
        {
            AvatarImage avatar = new AvatarImage();
            avatar.Width = avatar.Height = AVATAR_SIZE;
            return avatar;
        }

        return null;
    }

    void UpdateIconControl(TModel model)
    {
        if (model is BranchFilterModel branch
            && mIcon is Image branchIcon)
        {
            // A current branch gets the icon with a marker overlay at the bottom right.
            branchIcon.Source = FilterListItem<TModel>.GetIcon(branch.IsCurrent);

            return;
        }

        if (model is UserFilterModel user
            && mIcon is AvatarImage userIcon)
        {
            userIcon.UserName = user.ResolvedUser.Name;
            userIcon.IsGroup = user.ResolvedUser.User.IsGroup;
        }
    }

    /// <summary>
    /// Returns the lower-cased "select all" text when this row is the only one selected, otherwise
    /// the "this only" text.
    /// </summary>
    static string OnlyAllText(bool isOnlySelected)
    {
        return isOnlySelected
            ? PlasticLocalization.GetString(
                PlasticLocalization.Name.SelectAll).ToLower()
            : PlasticLocalization.GetString(
                PlasticLocalization.Name.ThisOnly).ToLower();
    }

    static IImage GetIcon(bool isCurrent = false)
    {
        IImage icon = PlasticImages.GetImage(
            PlasticImages.Name.BranchDefault, ThemeBrushes.Name.AccentIconControl);

        return isCurrent
            ? PlasticImages.GetCurrentBottomRightIcon(icon)
            : icon;
    }

    void SetEvents()
    {
        mAreEventsSet = true;

        mEventExceptionsCatcher.SetClickEvent(mCheckBox, CheckBox_Click);
        mEventExceptionsCatcher.SetClickEvent(mOnlyAllButton, OnlyAllButton_Click);
        mEventExceptionsCatcher.SetDoubleTappedEvent(this, Item_DoubleTapped);
    }

    const double AVATAR_SIZE = 22;
    const double ICON_SIZE = 16;

    /// <summary>
    /// Tracks whether the handlers are hooked so that OnDataContextChanged hooks them only once.
    /// </summary>
    bool mAreEventsSet;

    TModel mModel;
    Control mIcon;
    TextBlock mNameTextBlock;
    TextBlock mTooltipTextBlock;
    Button mOnlyAllButton;
    TextBlock mOnlyAllTextBlock;
    CheckBox mCheckBox;

    readonly EventExceptionsCatcher mEventExceptionsCatcher = new();
    readonly Func<string> mFetchFilterText;
    readonly IListOperations mListOperations;
}
