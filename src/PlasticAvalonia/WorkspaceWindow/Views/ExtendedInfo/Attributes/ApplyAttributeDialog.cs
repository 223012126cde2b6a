/*
 * Runs a modal dialog that picks an attribute name and value for a repository, either to apply a
 * new value or to edit an existing one. The constructor builds the controls and starts loading
 * attribute names through the statically imported dialog operations. It passes itself as the
 * IApplyAttributeDialog, so results come back through FillAttributes, FillValues and AddAttribute.
 * Picking a name requests that attribute's values. The value area switches between a single-line
 * drop-down and a multiline markdown editor, and the window is resized to match. The static entry
 * points read the chosen name and value after the dialog closes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Controls.Primitives;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;

using Codice.CM.Common;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Attributes;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Attributes;
using static PlasticGui.WorkspaceWindow.Attributes.ApplyAttributeDialogOperations;
using PlasticGui.WorkspaceWindow.QueryViews.Attributes;

using ExceptionsHandler = Codice.Client.Common.Threading.ExceptionsHandler;
using TextBoxes = AppUiFramework.ControlBuilder.TextBoxes;

namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.Attributes
{
    /// <summary>
    /// Implements IDisposable so event handlers attached in BuildComponents and its helpers are
    /// detached when the static entry points leave their using blocks.
    /// </summary>
    internal class ApplyAttributeDialog : PlasticDialog, IApplyAttributeDialog, System.IDisposable
    {
        /// <summary>
        /// Create mode: the name comes from the combo box's selection, so it is whatever was
        /// selected when the dialog closed. Result is true only for DialogResult.Ok. Any exception
        /// is handed to ExceptionsHandler and the default ApplyAttributeData is returned instead.
        /// </summary>
        internal static async Task<ApplyAttributeData> ApplyAttributeAsync(
            RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window)
        {
            try
            {
                using (var dialog = new ApplyAttributeDialog(null, repSpec, workspaceWindow))
                {
                    // The fields are read after ShowDialog completes but still inside the using
                    // block, before Dispose unhooks the handlers.
                    var dialogResult = await dialog.ShowDialog<DialogResult>(window);

                    return new ApplyAttributeData(
                        (string)dialog.mAttributeNamesComboBox.SelectedItem,
                        dialog.GetCurrentValue())
                    {
                        Result = dialogResult == DialogResult.Ok
                    };
                }
            }
            catch (System.Exception ex)
            {
                ExceptionsHandler.HandleException(
                    ex);
                return default(ApplyAttributeData);
            }
        }

        /// <summary>
        /// Edit mode: the name is taken from the given attribute, not from the combo box, because
        /// the combo is disabled and may have no selection if the name was missing from the loaded
        /// list.
        /// </summary>
        internal static async Task<ApplyAttributeData> EditAttributeAsync(
           RepositorySpec repSpec,
           AttributeRealizationInfo attribute,
           IWorkspaceWindow workspaceWindow,
           Window window)
        {
            try
            {
                using (var dialog = new ApplyAttributeDialog(
                    attribute,
                    repSpec,
                    workspaceWindow))
                {
                    var dialogResult = await dialog.ShowDialog<DialogResult>(
                        window);

                    return new ApplyAttributeData(
                        attribute.AttributeName,
                        dialog.GetCurrentValue())
                    {
                        Result = dialogResult == DialogResult.Ok
                    };
                }
            }
            catch (System.Exception ex)
            {
                ExceptionsHandler.HandleException(
                    ex);
                return default(ApplyAttributeData);
            }
        }

        /// <summary>
        /// Exposes the built controls to code outside the dialog; they stay null until the
        /// constructor has run BuildComponents.
        /// </summary>
        internal ComboBox AttributeNamesComboBox
        {
            get { return mAttributeNamesComboBox; }
        }

        internal AppUiFramework.Controls.DropDownTextBox AttributeValuesDropDown
        {
            get { return mAttributeValuesDropDown; }
        }

        internal MarkdownAttributeValueEditor MarkdownValueEditor
        {
            get { return mMarkdownEditor; }
        }

        /// <summary>
        /// editAttribute being null selects create mode. Markdown mode is decided once here from
        /// the existing value, but paste handling and FillValues may switch it later.
        /// </summary>
        ApplyAttributeDialog(
            AttributeRealizationInfo editAttribute,
            RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow)
        {
            mEditAttribute = editAttribute;
            mRepSpec = repSpec;
            mWorkspaceWindow = workspaceWindow;

            mIsEditingAttribute = editAttribute != null;
            mIsMarkdownMode = mIsEditingAttribute &&
                MarkdownDetector.IsMarkdown(editAttribute.Value);

            Title = PlasticLocalization.GetString(mIsEditingAttribute ?
                PlasticLocalization.Name.AttributeEdit : PlasticLocalization.Name.CreateAttribute);

            // Plain mode leaves height to SizeToContent and disables resizing. Markdown mode sets
            // a fixed 900x720 size, a 640x480 minimum and allows resizing.
            Width = mIsMarkdownMode ? DIALOG_WIDTH_MARKDOWN : DIALOG_WIDTH_PLAIN;
            CanResize = mIsMarkdownMode;
            if (mIsMarkdownMode)
            {
                MinWidth = DIALOG_MIN_WIDTH_MARKDOWN;
                MinHeight = DIALOG_MIN_HEIGHT_MARKDOWN;
                SizeToContent = SizeToContent.Manual;
                Height = DIALOG_HEIGHT_MARKDOWN;
            }

            // Controls must exist before the lines below touch them and before LoadAttributes can
            // report results.
            BuildComponents();

            // While editing, the name is fixed, so both the combo and the New button are locked
            // out.
            mAttributeNamesComboBox.IsEnabled = !mIsEditingAttribute;
            mNewAttributeButton.IsVisible = !mIsEditingAttribute;

            LoadAttributes(
                mRepSpec,
                mProgressControls,
                this);
        }

        void System.IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mAttributeNamesComboBox, AttributeNameComboBox_Changed);
            mEventExceptionsCatcher.UnsetClickEvent(
                mNewAttributeButton, NewAttributeButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mApplyButton, ApplyButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelButton, CancelButton_Clicked);

            // The null check covers a dialog whose construction failed before the drop-down was
            // created.
            if (mAttributeValuesDropDown != null)
            {
                mAttributeValuesDropDown.PastingFromClipboard -=
                    DropDown_PastingFromClipboard;
            }
        }

        /// <summary>
        /// Called with an attribute created from the New button. The name is appended to the list
        /// and selected, then its values are requested. This relies on FillAttributes having
        /// already created mAttributeNames.
        /// </summary>
        void IApplyAttributeDialog.AddAttribute(AttributeInfo attrInfo)
        {
            mAttributeNames.Add(attrInfo.Name);

            mAttributeNamesComboBox.UpdateItems(
                mAttributeNames,
                attrInfo.Name);

            GetValuesForAttribute(
                mRepSpec,
                attrInfo.Name,
                mProgressControls,
                this);
        }

        /// <summary>
        /// Rebuilds the name list. Setting SelectedIndex raises SelectionChanged, so
        /// AttributeNameComboBox_Changed fetches values for the chosen name. In edit mode, if the
        /// edited name is not in the list, nothing is selected and no values are requested. In
        /// create mode an empty list also leaves the selection unset.
        /// </summary>
        void IApplyAttributeDialog.FillAttributes(IList attributes)
        {
            mAttributeNames = new List<string>();
            foreach (AttributeInfo attrInfo in attributes)
                mAttributeNames.Add(attrInfo.Name);

            mAttributeNamesComboBox.ItemsSource = mAttributeNames;

            if (mIsEditingAttribute)
            {
                int index = mAttributeNames.IndexOf(mEditAttribute.AttributeName);
                if (index < 0)
                    return;

                mAttributeNamesComboBox.SelectedIndex = index;
                return;
            }

            if (attributes.Count > 0)
                mAttributeNamesComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// The drop-down items are always refreshed. In edit mode the existing value is shown in
        /// whichever editor matches the mode chosen at construction. In create mode, exactly one
        /// value that looks like markdown switches to the markdown editor; for example, two values,
        /// even markdown ones, stay in plain mode.
        /// </summary>
        void IApplyAttributeDialog.FillValues(IList values)
        {
            mAttributeValuesDropDown.FillItems(values.Cast<string>().ToArray());

            if (mIsEditingAttribute)
            {
                if (mIsMarkdownMode)
                {
                    mAttributeValueMarkdownBox.Text = mEditAttribute.Value;
                    return;
                }

                mAttributeValuesDropDown.Text = mEditAttribute.Value;
                return;
            }

            if (values.Count == 1 && MarkdownDetector.IsMarkdown((string)values[0]))
            {
                ShowMarkdownValue((string)values[0]);
                return;
            }

            ShowPlainValue(values.Count);
        }

        /// <summary>
        /// Raised whenever the selection changes, including changes made programmatically in
        /// FillAttributes and AddAttribute.
        /// </summary>
        void AttributeNameComboBox_Changed(object sender, System.EventArgs e)
        {
            GetValuesForAttribute(
                mRepSpec,
                (string)mAttributeNamesComboBox.SelectedItem,
                mProgressControls,
                this);
        }

        /// <summary>
        /// async void, so failures are caught here instead of escaping the event. The create
        /// operation receives the data from the sub-dialog and reports back through AddAttribute.
        /// </summary>
        async void NewAttributeButton_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                AttributeData data = await AttributeDataDialog.CreateAttributeInRepoAsync(mRepSpec, this);
                CreateAttribute(
                    data,
                    mWorkspaceWindow,
                    mProgressControls,
                    this);
            }
            catch (System.Exception ex)
            {
                ExceptionsHandler.HandleException(
                    ex);
            }
        }

        /// <summary>
        /// Only builds the data and hands it to the validation operation together with the progress
        /// controls. The dialog is not closed here.
        /// </summary>
        void ApplyButton_Clicked(object sender, System.EventArgs e)
        {
            var data = new ApplyAttributeData(
                (string)mAttributeNamesComboBox.SelectedItem,
                GetCurrentValue());

            ApplyAttributeValidation.Validation(
                data,
                this,
                mProgressControls);
        }

        void CancelButton_Clicked(object sender, System.EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// Reads from whichever editor is active and turns null text into an empty string, so
        /// callers always get a string.
        /// </summary>
        string GetCurrentValue()
        {
            return mIsMarkdownMode ?
                (mAttributeValueMarkdownBox.Text ?? string.Empty) :
                (mAttributeValuesDropDown.Text ?? string.Empty);
        }

        void BuildComponents()
        {
            SetTitle(Title);
            SetExplanation(PlasticLocalization
                .GetString(PlasticLocalization.Name.AttributeExplanation));

            Control attributeNameArea = CreateAttributeNameArea();
            Control attributeValueArea = CreateAttributeValueArea();

            AddComponents(
                attributeNameArea,
                attributeValueArea);

            var validationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(validationArea);

            // Apply is the default button, so Enter triggers it. Cancel reacts to Escape.
            mApplyButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ApplyButton));
            mApplyButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mApplyButton, ApplyButton_Clicked);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Clicked);

            AddButtons(mApplyButton, mCancelButton, null);

            // The progress controls show state in the validation area and include the Apply button
            // among their controls.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                new Control[] { mApplyButton });
        }

        Panel CreateAttributeNameArea()
        {
            mAttributeNamesComboBox = ComboBoxes.CreateComboBox(false);
            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mAttributeNamesComboBox, AttributeNameComboBox_Changed);

            mNewAttributeButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.NewButton));
            mEventExceptionsCatcher.SetClickEvent(
                mNewAttributeButton, NewAttributeButton_Clicked);

            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.AttributeNameLabel)),
                mAttributeNamesComboBox,
                mNewAttributeButton);
        }

        /// <summary>
        /// Both editors are created up front and share one Grid cell, and only one is visible at a
        /// time. This lets later mode switches only toggle visibility.
        /// </summary>
        Panel CreateAttributeValueArea()
        {
            mAttributeValuesDropDown = ControlBuilder.TextBoxes.CreateDropDownTextBox(
                string.Empty, new ContextMenu());
            mAttributeValuesDropDown.IsVisible = !mIsMarkdownMode;
            // The framework's own paste sanitizer is removed so DropDown_PastingFromClipboard can
            // inspect the raw clipboard text first.
            TextBoxes.RemovePasteSanitizer(mAttributeValuesDropDown);
            mAttributeValuesDropDown.PastingFromClipboard += DropDown_PastingFromClipboard;

            mAttributeValueMarkdownBox = ControlBuilder.TextBoxes.CreateTextBoxMultiline(string.Empty);
            mMarkdownEditor = new MarkdownAttributeValueEditor(mAttributeValueMarkdownBox);
            mMarkdownEditor.IsVisible = mIsMarkdownMode;

            var valueStack = new Grid();
            valueStack.Children.Add(mAttributeValuesDropDown);
            valueStack.Children.Add(mMarkdownEditor);

            mValueRow = EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.AttributeValueLabel)),
                valueStack);

            if (mIsMarkdownMode)
                SetValueRowLayout(mValueRow, isMarkdown: true);

            return mValueRow;
        }

        /// <summary>
        /// Reads the clipboard text. Markdown-looking text switches the dialog to the markdown
        /// editor with that text. Any other text is flattened to a single line and inserted at the
        /// selection. Empty clipboard text or an unavailable clipboard leaves the paste unhandled.
        /// </summary>
        async void DropDown_PastingFromClipboard(object sender, RoutedEventArgs e)
        {
            try
            {
                // In markdown mode the plain drop-down is hidden.
                if (mIsMarkdownMode)
                    return;

                TopLevel topLevel = TopLevel.GetTopLevel(mAttributeValuesDropDown);
                string pastedText = topLevel?.Clipboard == null
                    ? null
                    : await topLevel.Clipboard.GetTextAsync();

                if (string.IsNullOrEmpty(pastedText))
                    return;

                if (MarkdownDetector.IsMarkdown(pastedText))
                {
                    e.Handled = true;
                    ShowMarkdownValue(pastedText);
                    return;
                }

                e.Handled = true;

                InsertIntoDropDown(
                    SanitizeForSingleLine(pastedText));
            }
            catch (System.Exception ex)
            {
                ExceptionsHandler.HandleException(
                    ex);
            }
        }

        /// <summary>
        /// Same sizes as the markdown branch in the constructor. It also recenters, because
        /// switching from plain mode can grow the window around its old top-left corner.
        /// </summary>
        void ApplyMarkdownLayout()
        {
            MinWidth = DIALOG_MIN_WIDTH_MARKDOWN;
            MinHeight = DIALOG_MIN_HEIGHT_MARKDOWN;
            Width = DIALOG_WIDTH_MARKDOWN;
            CanResize = true;
            SizeToContent = SizeToContent.Manual;
            Height = DIALOG_HEIGHT_MARKDOWN;

            if (mValueRow != null)
                SetValueRowLayout(mValueRow, isMarkdown: true);

            RecenterOnOwner(
                DIALOG_WIDTH_MARKDOWN,
                DIALOG_HEIGHT_MARKDOWN);
        }

        /// <summary>
        /// Replaces the editor's whole text with the given value. The caret goes to the end, and a
        /// null value gives caret 0.
        /// </summary>
        void ShowMarkdownValue(string value)
        {
            mIsMarkdownMode = true;
            mAttributeValuesDropDown.IsVisible = false;
            mMarkdownEditor.IsVisible = true;

            mAttributeValueMarkdownBox.Text = value;

            ApplyMarkdownLayout();

            mAttributeValueMarkdownBox.Focus();
            mAttributeValueMarkdownBox.CaretIndex = (value?.Length) ?? 0;
        }

        /// <summary>
        /// Selects the first value when any were loaded, otherwise clears the selection with -1.
        /// </summary>
        void ShowPlainValue(int valuesCount)
        {
            mIsMarkdownMode = false;
            mMarkdownEditor.IsVisible = false;
            mAttributeValuesDropDown.IsVisible = true;

            mAttributeValuesDropDown.SelectedIndex = valuesCount > 0 ? 0 : -1;

            ApplyPlainLayout();
        }

        /// <summary>
        /// Centers the target size over the owner, then clamps it into the working area. For
        /// example, owner X 100 and width 1200 with target 900 gives x = 100 + 150 = 250. With a
        /// working area at 0 and width 1920, x may be at most 1020, so 250 stays, while a computed
        /// 1500 would drop to 1020.
        /// </summary>
        void RecenterOnOwner(double targetWidth, double targetHeight)
        {
            // Center on the owning window, kept inside the screen's working area.
            if (Owner is not Window owner)
                return;

            int x = (int)(owner.Position.X + (owner.Bounds.Width - targetWidth) / 2);
            int y = (int)(owner.Position.Y + (owner.Bounds.Height - targetHeight) / 2);

            // Falls back to the primary screen when the dialog's own screen can't be found. With
            // no screen at all, the position is left unclamped.
            Avalonia.Platform.Screen screen =
                Screens?.ScreenFromWindow(this) ?? Screens?.Primary;

            if (screen != null)
            {
                Avalonia.PixelRect wa = screen.WorkingArea;
                x = System.Math.Max(wa.X, System.Math.Min(wa.X + wa.Width - (int)targetWidth, x));
                y = System.Math.Max(wa.Y, System.Math.Min(wa.Y + wa.Height - (int)targetHeight, y));
            }

            Position = new Avalonia.PixelPoint(x, y);
        }

        /// <summary>
        /// Undoes the markdown minimums and lets height follow the content again. Unlike
        /// ApplyMarkdownLayout, it does not recenter.
        /// </summary>
        void ApplyPlainLayout()
        {
            MinWidth = 0;
            MinHeight = 0;
            CanResize = false;
            Width = DIALOG_WIDTH_PLAIN;
            SizeToContent = SizeToContent.Height;

            if (mValueRow != null)
                SetValueRowLayout(mValueRow, isMarkdown: false);
        }

        /// <summary>
        /// Replaces the current selection with the pasted text, whichever direction the selection
        /// was made. For example, text "abcdef" with SelectionStart 4 and SelectionEnd 2 gives
        /// start 2 and end 4. Pasting "XY" then yields "abXYef" with the caret at 4.
        /// </summary>
        void InsertIntoDropDown(string pastedText)
        {
            string currentText = mAttributeValuesDropDown.Text ?? string.Empty;
            int start = System.Math.Min(
                mAttributeValuesDropDown.SelectionStart,
                mAttributeValuesDropDown.SelectionEnd);
            int end = System.Math.Max(
                mAttributeValuesDropDown.SelectionStart,
                mAttributeValuesDropDown.SelectionEnd);

            string before = currentText.Substring(0, start);
            string after = currentText.Substring(end);

            mAttributeValuesDropDown.Text = before + pastedText + after;

            int newCaret = start + pastedText.Length;
            mAttributeValuesDropDown.SelectionStart = newCaret;
            mAttributeValuesDropDown.SelectionEnd = newCaret;
        }

        /// <summary>
        /// Replaces the platform newline sequence and tabs with spaces so the pasted text fits the
        /// single-line drop-down.
        /// </summary>
        static string SanitizeForSingleLine(string text)
        {
            return text
                .Replace(System.Environment.NewLine, " ")
                .Replace("\t", " ");
        }

        /// <summary>
        /// Expects the row built by EntriesPacker to be a DockPanel with the label in a StackPanel
        /// at index 0. Any other shape returns early after only the margin has been set.
        /// </summary>
        static void SetValueRowLayout(Panel row, bool isMarkdown)
        {
            row.Margin = isMarkdown ? new Thickness(0, ROW_TOP_PADDING_MARKDOWN, 0, 0) :
                new Thickness(0, ROW_TOP_PADDING_MARKDOWN, 0, 0);

            var dock = row as DockPanel;
            if (dock == null || dock.Children.Count == 0)
                return;

            // The content area is the last child; the first one holds the label.
            Control content = dock.Children[dock.Children.Count - 1];
            // Stretching lets the multiline editor fill the resizable window. Plain mode centers
            // the drop-down in the row.
            content.VerticalAlignment = isMarkdown ?
                VerticalAlignment.Stretch : VerticalAlignment.Center;

            var stack = dock.Children[0] as StackPanel;
            if (stack == null)
                return;

            // In markdown mode the label is pinned to the top with a 6-pixel offset so it lines up
            // with the first text line, not with the middle of a tall editor.
            VerticalAlignment labelAlign = isMarkdown ? VerticalAlignment.Top :
                VerticalAlignment.Center;
            stack.VerticalAlignment = labelAlign;
            stack.Margin = isMarkdown ? new Thickness(0, LABEL_TOP_PADDING, 0, 0) :
                new Thickness(0);

            foreach (Control child in stack.Children)
                child.VerticalAlignment = labelAlign;
        }

        ProgressControlsForDialogs mProgressControls;
        ComboBox mAttributeNamesComboBox;
        AppUiFramework.Controls.DropDownTextBox mAttributeValuesDropDown;
        TextBox mAttributeValueMarkdownBox;
        MarkdownAttributeValueEditor mMarkdownEditor;
        Panel mValueRow;
        Button mNewAttributeButton;
        Button mApplyButton;
        Button mCancelButton;

        /// <summary>
        /// Null until FillAttributes creates it. AddAttribute appends to it and hands it back to
        /// the combo.
        /// </summary>
        List<string> mAttributeNames;

        readonly bool mIsEditingAttribute;
        /// <summary>
        /// Not readonly because pasting markdown, FillValues and ShowPlainValue change it after
        /// construction. GetCurrentValue uses it to decide which editor to read.
        /// </summary>
        bool mIsMarkdownMode;
        readonly AttributeRealizationInfo mEditAttribute;
        readonly RepositorySpec mRepSpec;
        readonly IWorkspaceWindow mWorkspaceWindow;

        /// <summary>
        /// Dialog sizes used by the constructor and by the two layout methods.
        /// </summary>
        const int DIALOG_WIDTH_PLAIN = 475;
        const int DIALOG_WIDTH_MARKDOWN = 900;
        const int DIALOG_MIN_WIDTH_MARKDOWN = 640;
        const int DIALOG_HEIGHT_MARKDOWN = 720;
        const int DIALOG_MIN_HEIGHT_MARKDOWN = 480;
        const int HORIZONTAL_ALIGNMENT = 100;
        const int LABEL_TOP_PADDING = 6;
        const int ROW_TOP_PADDING_MARKDOWN = 10;
        /// <summary>
        /// Attaches and detaches every control event handler, so Dispose must detach the same
        /// handler methods that were attached.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
