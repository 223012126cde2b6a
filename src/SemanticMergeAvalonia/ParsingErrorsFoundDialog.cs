/*
 * Shows a resizable modal dialog that lists parse errors for the base, source and destination
 * files, each in its own expandable list, with actions to copy lines or launch a text tool.
 * ShowParsingErrors is the entry point: it builds the dialog, awaits it as a modal of the owner,
 * then disposes it. The constructor calls BuildComponents, which creates the lists, their copy
 * menus and the buttons, and hooks every handler through one EventExceptionsCatcher. Dispose
 * unhooks those same handlers. The three list boxes share state: selecting in one clears the other
 * two, so copying only ever takes lines from one side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;

using Codice.Client.Common.Threading;
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui;
using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using AppUiFramework.Theme;
using PlasticAvalonia.Ui;

namespace SemanticMergeAvalonia
{
    /// <summary>
    /// Keeps every control it hooks in fields so Dispose can later unhook the same instances; the
    /// internal getters expose those controls, and any of the list, menu or copy-item fields may be
    /// null when that side had no error list.
    /// </summary>
    internal class ParsingErrorsFoundDialog : PlasticDialog, IDisposable
    {
        internal ListBox BaseListBox { get { return mBaseListBox; } }
        internal ListBox SrcListBox { get { return mSrcListBox; } }
        internal ListBox DstListBox { get { return mDstListBox; } }
        internal ContextMenu BaseMenu { get { return mBaseMenu; } }
        internal ContextMenu SrcMenu { get { return mSrcMenu; } }
        internal ContextMenu DstMenu { get { return mDstMenu; } }
        internal Button CloseButton { get { return mCloseButton; } }
        internal Button TextToolButton { get { return mTextToolButton; } }

        /// <summary>
        /// Does nothing when the owner is null or hidden. Otherwise the using block waits until the
        /// dialog closes and then calls Dispose, so the event handlers are released only after the
        /// user is done.
        /// </summary>
        internal static async Task ShowParsingErrors(
            ParsingErrorsContainer errors,
            ErrorsType errorsType,
            bool warnUser,
            ITextToolLauncher textToolLauncher,
            Window owner)
        {
            if (owner == null || !owner.IsVisible)
                return;

            using (ParsingErrorsFoundDialog dialog = new ParsingErrorsFoundDialog(
                errors,
                errorsType,
                warnUser,
                textToolLauncher))
            {
                await dialog.ShowDialog(owner);
            }
        }

        internal ParsingErrorsFoundDialog(
            ParsingErrorsContainer errors,
            ErrorsType type,
            bool warnUser,
            ITextToolLauncher textToolLauncher)
        {
            mTextToolLauncher = textToolLauncher;

            // Manual sizing with resizing enabled lets the user enlarge the error lists beyond the
            // 660x450 start size, while the minimums keep the buttons and title readable.
            SizeToContent = SizeToContent.Manual;
            CanResize = true;

            Height = 450;
            Width = 660;
            MinHeight = 220;
            MinWidth = 540;

            BuildComponents(errors, type, warnUser);

            // The key handler is hooked last, after BuildComponents has created the list boxes it
            // looks up; Dispose removes it first.
            mEventExceptionsCatcher.SetKeyDownEvent(this, Dialog_KeyDown);
        }

        /// <summary>
        /// Mirrors every Set call made in the constructor and BuildExpander. A side whose error
        /// list was null left its fields null, so these calls receive null controls for that side.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetKeyDownEvent(this, Dialog_KeyDown);

            mEventExceptionsCatcher.UnsetClickEvent(mTextToolButton, TextToolButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCloseButton, CloseButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(mBaseCopyMenuItem, CopyMenu_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mSrcCopyMenuItem, CopyMenu_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mDstCopyMenuItem, CopyMenu_Clicked);

            mEventExceptionsCatcher.UnsetContainerPreparedEvent(mBaseListBox, ListBox_ContainerPrepared);
            mEventExceptionsCatcher.UnsetContainerPreparedEvent(mSrcListBox, ListBox_ContainerPrepared);
            mEventExceptionsCatcher.UnsetContainerPreparedEvent(mDstListBox, ListBox_ContainerPrepared);

            mEventExceptionsCatcher.UnsetSelectionChangedEvent(mBaseListBox, ListBox_SelectionChanged);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(mSrcListBox, ListBox_SelectionChanged);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(mDstListBox, ListBox_SelectionChanged);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The menu item's Tag holds the list box set in BuildExpander, which lets one handler
        /// serve all three copy items.
        /// </summary>
        private void CopyMenu_Clicked(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;

            if (menuItem == null)
                return;

            ListBox listBox = menuItem.Tag as ListBox;

            if (listBox == null)
                return;

            CopyToClipboard(listBox, Clipboard);
        }

        /// <summary>
        /// Handles the copy shortcut anywhere in the dialog, acting on whichever list box has
        /// focus, whether that is the list itself or one of its items.
        /// </summary>
        private void Dialog_KeyDown(object sender, KeyEventArgs e)
        {
            if (!GetPlasticShortcut.ForCopy().Matches(e))
                return;

            IInputElement element = this.GetFocusedElement();
            ListBox listBox = element as ListBox;

            // When an item has focus rather than the list, its Parent is used to reach the owning
            // list box.
            if (element is not ListBox)
                listBox = (element as ListBoxItem)?.Parent as ListBox;

            if (listBox == null)
                return;

            // The key press is marked handled only when something was copied, so the shortcut
            // keeps its normal effect when nothing is selected.
            if (!CopyToClipboard(listBox, Clipboard))
                return;

            e.Handled = true;
        }

        /// <summary>
        /// Each list row is given a class that turns off the hover highlight as Avalonia creates
        /// its container.
        /// </summary>
        private void ListBox_ContainerPrepared(object sender, ContainerPreparedEventArgs e)
        {
            ListBoxItem item = e.Container as ListBoxItem;

            if (item == null)
                return;

            ControlBuilder.ListBoxItems.SetNoHoverHighlightClass(item);
        }

        /// <summary>
        /// The launch runs through a thread waiter. The second callback runs once it completes and
        /// shows any exception the launch threw, instead of letting it escape the click handler.
        /// </summary>
        private void TextToolButton_Click(object sender, RoutedEventArgs e)
        {
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () =>
                {
                    mTextToolLauncher.LaunchTextTool();
                },
                () =>
                {
                    if (waiter.Exception == null)
                        return;

                    ExceptionsHandler.DisplayException(waiter.Exception);
                });
        }

        /// <summary>
        /// The title and the error lists are added first. The buttons are created afterwards and
        /// added to the dialog's button row by CreateButtonsArea itself.
        /// </summary>
        private void BuildComponents(
            ParsingErrorsContainer errors,
            ErrorsType type,
            bool warnUser)
        {
            AddComponents(
                CreateTitleArea(errors),
                CreateErrorsArea(errors));

            CreateButtonsArea(type, warnUser);
        }

        /// <summary>
        /// Builds one expander for one side. A null error list adds nothing and sets all three
        /// outputs to null, which is why the other handlers check these fields for null.
        /// </summary>
        private void BuildExpander(
            ExpanderGroup expanderGroup,
            List<string> errors,
            string header,
            out MenuItem menuItem,
            out ContextMenu menu,
            out ListBox listBox)
        {
            if (errors == null)
            {
                menuItem = null;
                listBox = null;
                menu = null;
                return;
            }

            listBox = new ListBox
            {
                BorderThickness = new Avalonia.Thickness(0),
                VerticalAlignment = VerticalAlignment.Stretch,
                SelectionMode = SelectionMode.Multiple,
                Focusable = true
            };

            // The Copy item shows the same gesture that Dialog_KeyDown listens for, so the menu
            // and the keyboard shortcut match.
            menuItem = MenuBuilder.BuildMenuItem(PlasticGui.PlasticLocalization.GetString(
                PlasticGui.PlasticLocalization.Name.MenuCopy));
            menuItem.InputGesture = GetPlasticShortcut.ForCopy();
            menuItem.Tag = listBox;

            mEventExceptionsCatcher.SetClickEvent(menuItem, CopyMenu_Clicked);

            mEventExceptionsCatcher.SetContainerPreparedEvent(listBox, ListBox_ContainerPrepared);
            mEventExceptionsCatcher.SetSelectionChangedEvent(listBox, ListBox_SelectionChanged);

            menu = MenuBuilder.BuildMenu(menuItem);
            listBox.ContextMenu = menu;

            // Each row is the side's header, a space, then the error text, for example header
            // "Base" and error "x" give "Base x". Rows are sorted with the default string
            // ordering, so copied text names its side and stays ordered.
            listBox.ItemsSource = errors.Select(error => header + " " + error).OrderBy(error => error);

            TextBlock expanderTitle = ControlBuilder.TextBlocks.CreateTextBlock(header);
            expanderGroup.Add(expanderTitle, listBox);
        }

        /// <summary>
        /// Keeps the selection confined to one list. Once a list gains items, the other two are
        /// cleared, so a copy never mixes sides. A change that only removes items is ignored, which
        /// stops the UnselectAll calls from cascading back.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            if (listBox == null)
                return;
            if (e.AddedItems.Count == 0)
                return;
            if (mBaseListBox != null && listBox == mBaseListBox)
            {
                mSrcListBox?.UnselectAll();
                mDstListBox?.UnselectAll();
            }
            else if (mSrcListBox != null && listBox == mSrcListBox)
            {
                mBaseListBox?.UnselectAll();
                mDstListBox?.UnselectAll();
            }
            else if (mDstListBox != null && listBox == mDstListBox)
            {
                mBaseListBox?.UnselectAll();
                mSrcListBox?.UnselectAll();
            }
        }

        /// <summary>
        /// The title text is chosen in this order: unparsed files win; otherwise unrebuilt files;
        /// otherwise the generic parsing-errors title.
        /// </summary>
        private static Control CreateTitleArea(ParsingErrorsContainer errors)
        {
            Avalonia.Controls.Image messageImage = ControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.Warn16, ThemeBrushes.Name.DialogWarningIconFill),
                16);
            messageImage.Margin = new Avalonia.Thickness(7, 0);
            messageImage.VerticalAlignment = VerticalAlignment.Center;

            bool hasMultipleErrors = errors.HasUnparsedFiles();
            bool hasOnlyUnrebuiltErrors = errors.HasUnrebuiltFiles();

            TextBlock messageText = ControlBuilder.TextBlocks.CreateMultilineTextBlock(
                hasMultipleErrors ? SemanticLocalization.GetString(SemanticLocalization.Name.ParsingErrorsTitleMultiple) :
                    hasOnlyUnrebuiltErrors ? SemanticLocalization.GetString(SemanticLocalization.Name.ParsingErrorsTitleUnrebuiltFiles) :
                        SemanticLocalization.GetString(SemanticLocalization.Name.ParsingErrorsTitle));
            messageText.VerticalAlignment = VerticalAlignment.Center;
            messageText.Margin = ControlBuilder.Margin.DefaultRight;

            DockPanel summaryPanel = new DockPanel();
            // The panel is filled with the warning icon docked and the message filling the
            // remaining space, using the LastToFirst child order.
            summaryPanel.AddChildren(
                null, messageImage,
                messageText, null,
                null, DockPanelChildrenOrder.LastToFirst);
            return summaryPanel;
        }

        /// <summary>
        /// Each side gets its own header text. The out fields are assigned here and remain null for
        /// any side without an error list.
        /// </summary>
        private Control CreateErrorsArea(ParsingErrorsContainer errors)
        {
            ExpanderGroup expanderGroup = new ExpanderGroup();

            BuildExpander(
                expanderGroup,
                errors.BaseErrors?.Errors,
                SemanticLocalization.GetString(SemanticLocalization.Name.SummaryHeaderBase),
                out mBaseCopyMenuItem,
                out mBaseMenu,
                out mBaseListBox);

            BuildExpander(
                expanderGroup,
                errors.SrcErrors?.Errors,
                SemanticLocalization.GetString(SemanticLocalization.Name.SummryHeaderSource),
                out mSrcCopyMenuItem,
                out mSrcMenu,
                out mSrcListBox);

            BuildExpander(
                expanderGroup,
                errors.DstErrors?.Errors,
                SemanticLocalization.GetString(SemanticLocalization.Name.SummaryHeaderDestination),
                out mDstCopyMenuItem,
                out mDstMenu,
                out mDstListBox);

            // Every present side starts expanded so all errors are visible as soon as the dialog
            // opens.
            expanderGroup.ExpandAll();

            return ControlBuilder.Borders.CreateBorder(expanderGroup, new Avalonia.Thickness(1));
        }

        private void CreateButtonsArea(ErrorsType type, bool warnUser)
        {
            // When warnUser is set, the close button carries the "anyway" label instead of
            // "close". In both cases it only closes the dialog.
            mCloseButton = ControlBuilder.Buttons.CreateButton(
                warnUser ? PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.ButtonAnyway) :
                    PlasticGui.PlasticLocalization.GetString(
                        PlasticGui.PlasticLocalization.Name.ButtonClose));
            // IsCancel makes Escape trigger this button.
            mCloseButton.IsCancel = true;

            mEventExceptionsCatcher.SetClickEvent(mCloseButton, CloseButton_Click);

            // The primary button's label depends on the errors type: the text-tool label for
            // CommandLine, the resolve-unstructured label otherwise. It always calls the same
            // launcher.
            mTextToolButton = ControlBuilder.Buttons.CreatePrimaryButton(
                type == ErrorsType.CommandLine ?
                    SemanticLocalization.GetString(SemanticLocalization.Name.TextToolButton) :
                    SemanticLocalization.GetString(SemanticLocalization.Name.ResolveUnstructured));

            mEventExceptionsCatcher.SetClickEvent(mTextToolButton, TextToolButton_Click);

            AddButtons(mTextToolButton, mCloseButton, null);
        }

        /// <summary>
        /// Returns false when nothing usable is selected. DefaultIfEmpty turns an empty selection
        /// into a single null entry, which the All check then rejects. Otherwise the sorted lines
        /// are joined with newlines and written to the clipboard without awaiting, and the method
        /// returns true.
        /// </summary>
        private static bool CopyToClipboard(ListBox listBox, Avalonia.Input.Platform.IClipboard clipboard)
        {
            IEnumerable<string> items = listBox.SelectedItems
                ?.OfType<string>()
                .DefaultIfEmpty()
                .OrderBy(items => items).ToList();

            if (items == null || items.Count() == 0 || items.All(x => string.IsNullOrEmpty(x)))
                return false;

            clipboard?.SetTextAsync(string.Join(Environment.NewLine, items));
            return true;
        }

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly ITextToolLauncher mTextToolLauncher;

        Button mCloseButton;
        Button mTextToolButton;

        MenuItem mBaseCopyMenuItem;
        MenuItem mSrcCopyMenuItem;
        MenuItem mDstCopyMenuItem;

        ContextMenu mBaseMenu;
        ContextMenu mSrcMenu;
        ContextMenu mDstMenu;

        ListBox mBaseListBox;
        ListBox mSrcListBox;
        ListBox mDstListBox;
    }
}
