/*
 * Builds the diff viewer's options drop-down button and the context menu behind it. The menu is
 * assembled from comparison method, syntax highlight, left and right encoding, text editor, font
 * and merged-annotation entries, each provided by its own class. The constructor stores the
 * listeners and builds everything. SetInfo then pushes the current comparison method, language and
 * per-side encoding data into the submenus and enables the button. Dispose passes disposal on to
 * each submenu and unhooks the two click handlers registered here.
 */
using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

using PlasticGui;
using MergetoolGui;
using Codice.CM.Client.Differences;
using XDiffGui.Options;
using Codice.CM.Client.Differences.Graphic;

namespace DiffAvalonia.Options
{
    internal class OptionsContextMenuButton
    {
        internal ContextMenu Menu { get { return mMenu; } }
        internal MergedAnnotateMenu MergedAnnotateMenu { get { return mMergedAnnotateMenu; } }
        internal ComparisonMethodMenu ComparisonMenu { get { return mComparisonMenu; } }
        internal EncodingMenu LeftEncodingMenu { get { return mLeftEncodingMenu; } }
        internal EncodingMenu RightEncodingMenu { get { return mRightEncodingMenu; } }
        internal TextEditorOptionsMenu TextEditorOptionsMenu { get { return mTextEditorOptionsMenu; } }

        /// <summary>
        /// The listeners are stored before BuildComponents because BuildMenu hands them to the
        /// submenus it creates. The merged-annotation listener is only passed through and is not
        /// kept.
        /// </summary>
        internal OptionsContextMenuButton(
            Window parentWindow,
            IComparisonMethodListener comparisonMethodListener,
            ISyntaxHighlightListener syntaxHighlightListener,
            IEncodingListener encodingListener,
            MergedAnnotateMenu.IMergedAnnotateListener mergedAnnotateListener)
        {
            mParentWindow = parentWindow;
            mComparisonMethodListener = comparisonMethodListener;
            mSyntaxHighlightListener = syntaxHighlightListener;
            mEncodingListener = encodingListener;

            BuildComponents(mergedAnnotateListener);
        }

        internal Button GetComponent()
        {
            return mPopupMenuButton;
        }

        /// <summary>
        /// Enables the button whenever info arrives. diffViewerData must not be null, since both
        /// its Left and Right are read; each side goes to its own encoding menu, tagged with its
        /// TextBoxContributor.
        /// </summary>
        internal void SetInfo(
            ComparisonMethodTypes comparisonMethod,
            Language language,
            DiffViewerData diffViewerData)
        {
            mPopupMenuButton.IsEnabled = true;

            mComparisonMenu.SetComparisonMethod(comparisonMethod);
            mSyntaxMenu.SetSyntaxHighlight(language);
            mLeftEncodingMenu.SetEncodingMenu(TextBoxContributor.Left, diffViewerData.Left);
            mRightEncodingMenu.SetEncodingMenu(TextBoxContributor.Right, diffViewerData.Right);
        }

        internal void Enable()
        {
            mPopupMenuButton.IsEnabled = true;
        }

        internal void Disable()
        {
            mPopupMenuButton.IsEnabled = false;
        }

        /// <summary>
        /// Every submenu object built in BuildMenu is disposed here, and both click handlers
        /// registered through mEventExceptionsCatcher are unset through that same instance.
        /// </summary>
        internal void Dispose()
        {
            mComparisonMenu.Dispose();
            mLeftEncodingMenu.Dispose();
            mRightEncodingMenu.Dispose();
            mSyntaxMenu.Dispose();
            mTextEditorOptionsMenu.Dispose();
            mMergedAnnotateMenu.Dispose();

            mEventExceptionsCatcher.UnsetClickEvent(
                mPopupMenuButton,
                Menu_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mChangeFontMenuItem,
                ChangeFontMenuItem_Click);
        }

        /// <summary>
        /// Opens the context menu held by the button, anchored on the button itself.
        /// </summary>
        void Menu_Click(object sender, System.EventArgs e)
        {
            mPopupMenuButton.ContextMenu.Open(mPopupMenuButton);
        }

        void ChangeFontMenuItem_Click (object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            ChangeFont.Async(mParentWindow);
        }

        /// <summary>
        /// BuildMenu must run first: the button is created with the Menu property, which returns
        /// mMenu and is null until BuildMenu assigns it.
        /// </summary>
        void BuildComponents(MergedAnnotateMenu.IMergedAnnotateListener mergedAnnotateListener)
        {
            BuildMenu(mergedAnnotateListener);

            mPopupMenuButton = ControlBuilder.Buttons.CreateFlatDropDownButton(
                PlasticImages.GetImage(PlasticImages.Name.DiffOptions), Menu);

            mEventExceptionsCatcher.SetClickEvent(
                mPopupMenuButton,
                Menu_Click);
        }

        /// <summary>
        /// The order of controls in the final array sets the menu layout. The comparison and text
        /// editor classes fill a MenuItem built here, while the syntax, encoding and
        /// merged-annotation classes create their own and expose it through GetMenuItem. The
        /// merged-annotation separator and submenu come last and stay hidden until that menu's
        /// SetData receives a non-null list.
        /// </summary>
        void BuildMenu(MergedAnnotateMenu.IMergedAnnotateListener mergedAnnotateListener)
        {
            MenuItem comparisonMethodMenu = MenuBuilder.BuildMenuItem(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.ComparisonMethodMenu));

            mComparisonMenu = ComparisonMethodMenu.BuildForSubmenu(
                mComparisonMethodListener,
                comparisonMethodMenu);

            mSyntaxMenu = new SyntaxHighlightMenu(
                mSyntaxHighlightListener);

            mLeftEncodingMenu = new EncodingMenu(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.LeftEncodingMenu),
                mParentWindow,
                mEncodingListener);

            mRightEncodingMenu = new EncodingMenu(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.RightEncodingMenu),
                mParentWindow,
                mEncodingListener);

            mChangeFontMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.FontChangeMenuOption));

            mEventExceptionsCatcher.SetClickEvent(
                mChangeFontMenuItem,
                ChangeFontMenuItem_Click
                );


            MenuItem textEditorMenu = MenuBuilder.BuildMenuItem(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.TextEditorOptionsMenu));

            mTextEditorOptionsMenu = TextEditorOptionsMenu.BuildForSubmenu(textEditorMenu);

            mMergedAnnotateMenu = new MergedAnnotateMenu(mergedAnnotateListener, MergetoolLocalization.GetString(MergetoolLocalization.Name.MergedAnnotateColorsMenuOption));

            mMenu = MenuBuilder.BuildMenu(
                new Control[]
                {
                    comparisonMethodMenu,
                    mSyntaxMenu.GetMenuItem(),
                    new Separator(),
                    mLeftEncodingMenu.GetMenuItem(),
                    mRightEncodingMenu.GetMenuItem(),
                    new Separator(),
                    textEditorMenu,
                    mChangeFontMenuItem,
                    mMergedAnnotateMenu.GetSeparator(),
                    mMergedAnnotateMenu.GetMenuItem()
                });
        }

        ContextMenu mMenu;

        MenuItem mChangeFontMenuItem;

        ComparisonMethodMenu mComparisonMenu;
        SyntaxHighlightMenu mSyntaxMenu;
        EncodingMenu mLeftEncodingMenu;
        EncodingMenu mRightEncodingMenu;
        TextEditorOptionsMenu mTextEditorOptionsMenu;
        MergedAnnotateMenu mMergedAnnotateMenu;

        Button mPopupMenuButton;

        readonly Window mParentWindow;
        readonly IComparisonMethodListener mComparisonMethodListener;
        readonly ISyntaxHighlightListener mSyntaxHighlightListener;
        readonly IEncodingListener mEncodingListener;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new();
    }
}
