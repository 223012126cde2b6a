/*
 * Lays out a main view and an optional subview in a grid, side by side or stacked by orientation,
 * with a splitter in the middle column or row. The main view sits at index 0, the splitter at 1
 * and the subview at 2, both in the children and in the definitions. HasSubview and
 * HasSubviewDefinition detect a subview only by a count of three, so SetMainView must run before
 * SetSubview and no other children should be added. The subview track starts at zero size.
 * ShowSubview and HideSubview drive the framework's grid animations and keep the last size in
 * mSavedSubviewSize so it can be restored.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Layout;

namespace PlasticAvalonia.Ui
{
    internal class PlasticSplitView : Grid
    {
        internal bool IsSplitterVisibleForTesting
        {
            get { return mSplitter != null && mSplitter.IsVisible; }
            set { if (mSplitter!= null) mSplitter.IsVisible = value; }
        }

        internal double SavedSubviewSizeForTesting
        {
            get { return mSavedSubviewSize; }
            set { mSavedSubviewSize = value; }
        }

        internal PlasticSplitView()
        : this(Orientation.Horizontal)
        {
        }

        internal PlasticSplitView(Control view)
            : this(view, Orientation.Horizontal)
        {
        }

        internal PlasticSplitView(
            Control view,
            Orientation orientation)
            : this(orientation)
        {
            SetMainView(view);
        }

        PlasticSplitView(Orientation orientation)
        {
            mOrientation = orientation;
        }

        /// <summary>
        /// Builds the first two tracks: a star track for the main view and a splitter track created
        /// as Auto but set straight to zero size, with the splitter hidden, so only the main view
        /// shows until a subview is expanded.
        /// </summary>
        internal void SetMainView(Control view)
        {
            mView = view;
            mView.ClipToBounds = true;

            if (mOrientation == Orientation.Horizontal)
            {
                ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
                mSplitterColumn = new ColumnDefinition(10, GridUnitType.Auto);
                mSplitterColumn.Width = new GridLength(0);
                ColumnDefinitions.Add(mSplitterColumn);

                mSplitter = AppUiFramework.ControlBuilder.Splitters
                    .CreateVerticalSplitter();
                mSplitter.IsVisible = false;

                Grid.SetColumn(mView, 0);
                Grid.SetColumn(mSplitter, 1);
            }
            else
            {
                RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star));
                mSplitterRow = new RowDefinition(10, GridUnitType.Auto);
                mSplitterRow.Height = new GridLength(0);
                RowDefinitions.Add(mSplitterRow);

                mSplitter = AppUiFramework.ControlBuilder.Splitters
                    .CreateHorizontalSplitter();
                mSplitter.IsVisible = false;

                Grid.SetRow(mView, 0);
                Grid.SetRow(mSplitter, 1);
            }

            Children.Add(mView);
            Children.Add(mSplitter);
        }

        internal void ShowSubview()
        {
            // Needs both the subview control and its grid track. A visible splitter means the
            // subview is already shown, so a second call does nothing.
            if (!HasSubview() || !HasSubviewDefinition())
                return;

            if (mSplitter.IsVisible)
                return;

            // Zero means no size is remembered yet, so the size comes from the initial proportion:
            // 0.3 on a 1000-pixel-wide view gives 300.
            if (mSavedSubviewSize == 0)
                mSavedSubviewSize = mSubviewInitialPercent * GetMainAxisLength();

            if (mOrientation == Orientation.Horizontal)
            {
                AppUiFramework.ControlAnimation.ForGrid.ExpandColumn(
                    mSubviewColumn, mSavedSubviewSize, mSubviewMinSize,
                    mSplitter, mSplitterColumn, this);
            }
            else
                AppUiFramework.ControlAnimation.ForGrid.ExpandRow(
                    mSubviewRow, mSavedSubviewSize, mSubviewMinSize,
                    this, mSplitter, mSplitterRow);
        }

        internal void HideSubview()
        {
            if (!HasSubview() || !HasSubviewDefinition())
                return;

            if (!mSplitter.IsVisible)
                return;

            if (mOrientation == Orientation.Horizontal)
            {
                // The current size is saved before minimizing so the next ShowSubview restores the
                // same width or height.
                mSavedSubviewSize = mSubviewColumn.ActualWidth;
                AppUiFramework.ControlAnimation.ForGrid.
                    MinimizeColumn(
                        mSubviewColumn, mSplitter,
                        mSplitterColumn, this);
            }
            else
            {
                mSavedSubviewSize = mSubviewRow.ActualHeight;
                AppUiFramework.ControlAnimation.ForGrid.MinimizeRow(
                    mSubviewRow, this, mSplitter, mSplitterRow);
            }

            // Focus moves back to the main view, since the collapsed subview may have held it.
            mView.Focus();
        }

        /// <summary>
        /// Replaces any existing subview. A size of -1, the default, keeps the remembered size; any
        /// other value overrides it. The new track is a zero-width star track, so the subview stays
        /// hidden until ShowSubview.
        /// </summary>
        internal void SetSubview(Control subview,
            double initialProportion, int minSize, double size = -1)
        {
            if (HasSubview())
                RemoveSubview();

            mSubviewInitialPercent = initialProportion;
            mSubview = subview;
            mSubview.ClipToBounds = true;
            mSubviewMinSize = minSize;

            if (size != -1)
                mSavedSubviewSize = size;

            if (mOrientation == Orientation.Horizontal)
            {
                mSubviewColumn = new ColumnDefinition(0, GridUnitType.Star);
                mSubviewColumn.MinWidth = 0;
                ColumnDefinitions.Add(mSubviewColumn);
                Grid.SetColumn(mSubview, 2);
            }
            else
            {
                mSubviewRow = new RowDefinition(0, GridUnitType.Star);
                mSubviewRow.MinHeight = 0;
                RowDefinitions.Add(mSubviewRow);
                Grid.SetRow(mSubview, 2);
            }

            Children.Add(mSubview);
        }

        internal Control GetSubview()
        {
            if (!HasSubview())
                return null;

            // Index 2 holds the subview, given the child order kept by SetMainView and SetSubview.
            return Children[2];
        }

        /// <summary>
        /// Removes the child and the track at index 2 and hides the splitter. mSplitter is used
        /// unconditionally, so SetMainView must have run first. The remembered size is kept for a
        /// later subview.
        /// </summary>
        internal void RemoveSubview()
        {
            if (HasSubview())
                Children.RemoveAt(2);

            if (HasSubviewDefinition())
            {
                if (mOrientation == Orientation.Horizontal)
                    ColumnDefinitions.RemoveAt(2);
                else
                    RowDefinitions.RemoveAt(2);
            }

            mSubview = null;
            mSubviewColumn = null;
            mSubviewRow = null;

            mSplitter.IsVisible = false;
        }

        /// <summary>
        /// Caps the subview track so the main view keeps its minimum: for a 1000-pixel-wide
        /// horizontal view, the cap is 1000 - 720 = 280.
        /// </summary>
        internal void SetSubViewMaxSize()
        {
            if (mOrientation == Orientation.Horizontal &&
                mSubviewColumn != null)
            {
                AppUiFramework.ControlAnimation.ForGrid.
                    SetColumnMaxWidth(
                        mSubviewColumn,
                        CalculateSubViewMaxSize());
            }
            else if (
                mOrientation == Orientation.Vertical &&
                mSubviewRow != null)
            {
                AppUiFramework.ControlAnimation.ForGrid.
                    SetRowMaxHeight(
                        mSubviewRow,
                        CalculateSubViewMaxSize());
            }
        }

        /// <summary>
        /// Visible means the subview track currently has a positive actual size.
        /// </summary>
        internal bool IsSubViewVisible()
        {
            if (mOrientation == Orientation.Horizontal)
                return mSubviewColumn != null
                    && mSubviewColumn.ActualWidth > 0;

            return mSubviewRow != null && mSubviewRow.ActualHeight > 0;
        }

        /// <summary>
        /// Uses the live size when the subview is visible and the remembered one otherwise. A size
        /// larger than the whole view is replaced by the maximum subview size.
        /// </summary>
        internal double GetSubviewSize()
        {
            double subviewSize = mSavedSubviewSize;
            if (IsSubViewVisible())
                subviewSize = mOrientation == Orientation.Horizontal
                    ? mSubviewColumn.ActualWidth
                    : mSubviewRow.ActualHeight;

            return subviewSize > GetMainAxisLength()
                ? CalculateSubViewMaxSize() 
                : subviewSize;
        }

        /// <summary>
        /// Falls back to the initial proportion before layout has given the view a size, or when
        /// nothing is remembered and the subview is hidden. Otherwise the size over the main axis
        /// is rounded to two decimals: 333 over 1000 gives 0.33.
        /// </summary>
        internal double GetSubviewSizePercent()
        {
            if (GetMainAxisLength() <= 0)
                return mSubviewInitialPercent;

            if (mSavedSubviewSize == 0 && !IsSubViewVisible())
                return mSubviewInitialPercent;

            return System.Math.Round(
                GetSubviewSize() / GetMainAxisLength(), 2);
        }

        bool HasSubview()
        {
            return Children.Count == 3;
        }

        bool HasSubviewDefinition()
        {
            if (mOrientation == Orientation.Horizontal)
                return ColumnDefinitions.Count == 3;

            return RowDefinitions.Count == 3;
        }

        double GetMainAxisLength()
        {
            return mOrientation == Orientation.Horizontal
                ? Bounds.Width : Bounds.Height;
        }

        double CalculateSubViewMaxSize()
        {
            if (mOrientation == Orientation.Horizontal)
                return Bounds.Width - MAIN_VIEW_MIN_WIDTH;

            return Bounds.Height - MAIN_VIEW_MIN_HEIGHT;
        }

        /// <summary>
        /// Zero in mSavedSubviewSize means no size has been remembered yet.
        /// </summary>
        double mSubviewMinSize = 0;
        double mSubviewInitialPercent = 0;
        double mSavedSubviewSize = 0;
        readonly Orientation mOrientation;

        Control mView;
        Control mSubview;
        GridSplitter mSplitter;

        ColumnDefinition mSplitterColumn;
        ColumnDefinition mSubviewColumn;
        RowDefinition mSplitterRow;
        RowDefinition mSubviewRow;

        /// <summary>
        /// Minimum width or height left for the main view when the subview is capped.
        /// </summary>
        const int MAIN_VIEW_MIN_WIDTH = 720;
        const int MAIN_VIEW_MIN_HEIGHT = 300;
    }
}
