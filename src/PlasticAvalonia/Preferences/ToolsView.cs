/*
 * Lets the user edit an ordered list of diff or merge tool entries in the preferences window. A
 * table shows the ToolData list held by ToolsDataConfigurator, and selecting a row loads that
 * entry's command and file type into the editor controls below it. Saving writes the editor values
 * back into the selected ToolData. The Up, Down, Add, Remove and Save actions each change the
 * configurator's list and then refill the table through UpdateToolsData, whose row selection runs
 * the selection handler to reload the editors. SavePreferences commits any pending edit before the
 * whole list is written to the client configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Utils;

using PlasticGui;
using PlasticGui.PreferencesWindow;
using static PlasticGui.PreferencesWindow.ToolCommandParser;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.Preferences
{
    internal partial class ToolsView : StackPanel, IPreferencesView
    {
        internal string Title { get => mTitle; }
        internal TextBlock TitleField { get => mTitleField; }
        internal TreeDataGrid Table { get => mToolsTable.Table; }
        internal Button AddButton { get => mAddButton; }
        internal Button RemoveButton { get => mRemoveButton; }
        internal Button UpButton { get => mUpButton; }
        internal Button DownButton { get => mDownButton; }
        internal RadioButtonGroup TypeGroup { get => mTypeRadioButtonGroup; }
        internal TextBox Extension { get => mFileExtensionField; }
        internal ComboBox ToolPopUpButton { get => mToolComboBox; }
        internal TextBox ToolCommand { get => mToolCommandField; }
        internal Button SaveToolButton { get => mSaveToolButton; }
        internal TextBlock ToolNotification { get => mToolCommandNotification; }
        internal ToolsViewType ViewType { get => mViewType; }
        /// <summary>
        /// Replaces the file-existence check that ValidateToolCommandField uses when it checks a
        /// typed program path; without a call, a new ExistFile is used.
        /// </summary>
        internal IExistFile ExistFile { set => mExistFile = value; }


        /// <summary>
        /// The table only exists after BuildComponents, so the first fill has to follow it; passing
        /// -1 leaves no row selected, so the editors stay disabled as BuildComponents left them.
        /// </summary>
        internal ToolsView(
            Window window,
            ToolsViewType viewType)
        {
            mWindow = window;
            mViewType = viewType;
            mToolsDataConfigurator = new ToolsDataConfigurator(viewType);

            BuildComponents();

            UpdateToolsData(
                mToolsTable,
                mToolsDataConfigurator.Tools,
                -1);
        }

        // IPreferencesView
        bool IPreferencesView.SavePreferences()
        {
            // Commits the editor into the selected ToolData first so an unsaved edit is included;
            // if there is no selection or validation fails, SaveTool returns quietly and the list
            // is stored without that edit.
            SaveTool();
            ClientConfig.Get().Save(mToolsDataConfigurator.GetData());
            return true;
        }

        /// <summary>
        /// Detaches the handlers that the Create methods attached through mEventExceptionsCatcher,
        /// then disposes the table wrapper.
        /// </summary>
        internal void Dispose()
        {
            mTypeRadioButtonGroup.Dispose();

            mEventExceptionsCatcher.UnsetClickEvent(
                mUpButton, UpButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mDownButton, DownButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mAddButton, AddButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mRemoveButton, RemoveButton_Click);

            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mToolComboBox, ToolPopUpButton_Changed);

            mEventExceptionsCatcher.UnsetClickEvent(
                mExecutableFileBrowserButton, ExecutableFileBrowserButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mSaveToolButton, SaveToolButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mHelpButton, HelpButton_Click);

            mEventExceptionsCatcher.UnsetObservableTextProperty(
                mToolCommandField, ToolCommandField_TextChanged);

            mEventExceptionsCatcher.UnsetObservableTextProperty(
                mFileExtensionField, FileExtensionField_TextChanged);

            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mToolsTable.Table.RowSelection, ToolsTable_SelectionChanged);

            mToolsTable.Dispose();
        }

        void TypeRadioGroup_Changed(
            object sender,
            EventArgs args)
        {
            // The extension box is usable only when the checked radio text equals the localized
            // Extension label; any other type stores "*" on save.
            mFileExtensionField.IsEnabled =
                mTypeRadioButtonGroup.GetCheckedRadioButtonText() ==
                    PlasticLocalization.GetString(PlasticLocalization.Name.Extension);

            // Any type change counts as an unsaved edit.
            mSaveToolButton.IsEnabled = true;
        }

        void ToolPopUpButton_Changed(
            object sender,
            EventArgs args)
        {
            // Programmatic index changes, from SetToolCommand or the initial custom selection,
            // happen with the list closed, so they never overwrite the typed command; only a pick
            // from the open list fills in a template.
            if (!mToolComboBox.IsDropDownOpen)
                return;

            // The combo items were built from mExternalToolInfos in the same order, so the
            // selected index addresses the matching info.
            ExternalToolInfo toolInfo = mExternalToolInfos[mToolComboBox.SelectedIndex];

            mToolCommandField.Text =
                ToolCommandParser.GetToolCommand(
                    toolInfo.ExecutableName, toolInfo.Arguments);
        }

        void UpButton_Click(
            object sender,
            EventArgs args)
        {
            // The Up button is enabled only when the selected row is above 0, so selectedRow - 1
            // stays in range; moving from row 3 reselects row 2.
            int selectedRow = DataGridOperations.GetFirstSelectedRow(mToolsTable.Table);

            mToolsDataConfigurator.MoveToolToHead(selectedRow);

            UpdateToolsData(
                mToolsTable,
                mToolsDataConfigurator.Tools,
                selectedRow - 1);
        }

        void DownButton_Click(
            object sender,
            EventArgs args)
        {
            // The Down button is enabled only when the row is not the last, so selectedRow + 1
            // stays in range; moving from row 1 reselects row 2.
            int selectedRow = DataGridOperations.GetFirstSelectedRow(mToolsTable.Table);

            mToolsDataConfigurator.MoveToolToTail(selectedRow);

            UpdateToolsData(
                mToolsTable,
                mToolsDataConfigurator.Tools,
                selectedRow + 1);
        }

        void AddButton_Click(
            object sender,
            EventArgs args)
        {
            mToolsDataConfigurator.AddNewTool();

            // Rows.Count is read before the refill, so it still holds the old count; with 4 rows
            // shown, index 4, the fifth row of the refilled table, is selected.
            UpdateToolsData(
                mToolsTable,
                mToolsDataConfigurator.Tools,
                mToolsTable.Table.Rows.Count);
        }

        void RemoveButton_Click(
            object sender,
            EventArgs args)
        {
            mToolsDataConfigurator.RemoveTool(
                DataGridOperations.GetFirstSelectedRow(mToolsTable.Table));

            // Passing -1 clears the selection after the refill, and DisableAll then empties and
            // disables the editors because no entry is being edited.
            UpdateToolsData(
                mToolsTable,
                mToolsDataConfigurator.Tools,
                -1);

            DisableAll();
        }

        /// <summary>
        /// Being async void, exceptions raised after the await do not go back to the code that
        /// raised the click, so they are handled inside the method.
        /// </summary>
        async void ExecutableFileBrowserButton_Click(
            object sender,
            EventArgs args)
        {
            try
            {
                string exePath = await FileSystemOperation.GetExePath(mWindow);

                // A null path means no executable was chosen, and the current command text is
                // kept.
                if (exePath == null)
                    return;

                // Only the program part is replaced: the arguments parsed from the current text
                // are kept and combined with the new path.
                string currentArguments =
                    ToolCommandParser.GetToolCommand(mToolCommandField.Text).Arguments;

                mToolCommandField.Text = ToolCommandParser.GetToolCommand(
                    exePath, currentArguments);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        void SaveToolButton_Click(
            object sender,
            EventArgs args)
        {
            SaveTool();
        }

        void HelpButton_Click(
            object sender,
            EventArgs args)
        {
            // The localized help text carries CM_HELP_INDENT runs, which are removed before it is
            // shown.
            GuiMessage.ShowInformation(
                PlasticLocalization.GetString(PlasticLocalization.Name.ProgramHelp),
                GetToolCommandHelp(mViewType).Replace(CM_HELP_INDENT, string.Empty));
        }

        void ToolsTable_SelectionChanged(
            object sender,
            EventArgs args)
        {
            // RowSelection reports a model index; it is turned into a row index, which is also the
            // index into the configurator's list because sorting is turned off.
            int selectedRow = mToolsTable.Table.Source.Rows.ModelIndexToRowIndex(
                mToolsTable.Table.RowSelection.SelectedIndex);

            // A negative index means nothing is selected, for example after a refill with -1, so
            // the editors are cleared and disabled.
            if (selectedRow < 0)
            {
                DisableAll();
                return;
            }

            ToolData selectedTool = mToolsDataConfigurator.Tools[selectedRow];

            SetToolCommand(selectedTool);
            SetSelectedTypeOnChooser(selectedTool);
            EnableButtonsAfterSelectingRow(selectedRow);

            // Loading the row sets the text fields, and that fires the text-changed handlers that
            // enable Save; resetting it afterwards makes a freshly loaded row start out unchanged.
            mSaveToolButton.IsEnabled = false;
        }

        void ToolCommandField_TextChanged(string text)
        {
            mSaveToolButton.IsEnabled = true;
        }

        void FileExtensionField_TextChanged(string text)
        {
            mSaveToolButton.IsEnabled = true;
        }

        void SaveTool()
        {
            // Works on the selected row; with no selection, or when the command is blank or fails
            // validation, nothing is written.
            int selectedRow = DataGridOperations.GetFirstSelectedRow(mToolsTable.Table);

            if (selectedRow < 0)
                return;

            if (!ValidateToolCommandField(
                    mToolCommandField.Text, mToolCommandNotification, mExistFile))
                return;

            // The type is written before the command; both change the ToolData object held in the
            // configurator's list.
            SaveFileTypeAndExtension(selectedRow);
            SaveToolCommandText(selectedRow);

            // Refilling with the same row selected reruns the selection handler, so the editors
            // reload from the saved data.
            UpdateToolsData(
                mToolsTable,
                mToolsDataConfigurator.Tools,
                selectedRow);

            mSaveToolButton.IsEnabled = false;
        }

        void DisableAll()
        {
            // Add is not in the disabled set, so a new entry can still be created when no row is
            // selected.
            ControlArray.Disable(GetAllControlsToDisable());

            mToolCommandField.Text = string.Empty;
            mFileExtensionField.Text = string.Empty;
        }

        void SetToolCommand(ToolData toolData)
        {
            mToolCommandField.IsEnabled = true;
            mExecutableFileBrowserButton.IsEnabled = true;

            // Reads the command from the table column whose header matches the view type, the diff
            // or the merge program column.
            mToolCommandField.Text =
                ToolDataView.GetColumnText(toolData, GetToolColumnName(mViewType));

            mToolComboBox.IsEnabled = true;

            // The command now in the field is parsed to pick the matching program entry; the list
            // is closed, so the change handler leaves the text alone.
            mToolComboBox.SelectedIndex = GetSelectedExternalToolIndex(
                (List<string>)mToolComboBox.ItemsSource,
                ToolCommandParser.GetToolCommand(mToolCommandField.Text));
        }

        void SetSelectedTypeOnChooser(ToolData toolData)
        {
            mTypeRadioButtonGroup.IsEnabled = true;

            // "*" marks an entry with no extension filter, and it is shown as an empty extension
            // box instead of a literal asterisk.
            mFileExtensionField.Text = toolData.FileExtensions != "*" ?
                toolData.FileExtensions : string.Empty;

            SelectTypeChooser(toolData);
        }

        void SelectTypeChooser(ToolData toolData)
        {
            // Maps the stored data back to a radio label: any extension text other than "*" means
            // Extension; with "*", eDirectory means Directory, and anything else means All files.
            string typeText = GetTypeChooserTitle(toolData);
            mTypeRadioButtonGroup.CheckRadioButton(typeText);

            mFileExtensionField.IsEnabled =
                typeText == PlasticLocalization.GetString(PlasticLocalization.Name.Extension);
        }

        void EnableButtonsAfterSelectingRow(int selectedRow)
        {
            ControlArray.Enable(new Control[] { mAddButton, mRemoveButton });
            // Up is enabled for any row but the first and Down for any row but the last; with 3
            // rows and row 2 selected, Up is enabled and Down is not.
            mUpButton.IsEnabled = selectedRow > 0;
            mDownButton.IsEnabled = selectedRow < mToolsTable.Table.Rows.Count - 1;
        }

        void SaveFileTypeAndExtension(int selectedRow)
        {
            // Reverses GetTypeChooserTitle: All files and Directory both store "*" and differ only
            // in FileType, while any other checked text stores eTextFile with the typed
            // extensions.
            string selectedType = mTypeRadioButtonGroup.GetCheckedRadioButtonText();

            ToolData toolData = mToolsDataConfigurator.Tools[selectedRow];

            if (selectedType == PlasticLocalization.GetString(PlasticLocalization.Name.AllFiles))
            {
                toolData.FileType = Codice.CM.Common.EnumRevisionType.eUnknown;
                toolData.FileExtensions = "*";
            }
            else if (selectedType == PlasticLocalization.GetString(PlasticLocalization.Name.Directory))
            {
                toolData.FileType = Codice.CM.Common.EnumRevisionType.eDirectory;
                toolData.FileExtensions = "*";
            }
            else // selectedType == "Extension"
            {
                toolData.FileType = Codice.CM.Common.EnumRevisionType.eTextFile;
                toolData.FileExtensions = mFileExtensionField.Text;
            }
        }

        void SaveToolCommandText(int selectedRow)
        {
            // Only the first element of the Tools array is edited and any later elements are kept;
            // a null or empty array is replaced by a one-element array.
            string[] tools = mToolsDataConfigurator.Tools[selectedRow].Tools;
            if (tools == null || tools.Length == 0)
                tools = new string[1];

            tools[0] = mToolCommandField.Text;
            // Assigned back because the array may be a new one created above.
            mToolsDataConfigurator.Tools[selectedRow].Tools = tools;
        }

        Control[] GetAllControlsToDisable()
        {
            // The controls that make sense only while a row is selected, plus every type radio
            // button.
            List<Control> controls = new List<Control>
            {
                mUpButton,
                mDownButton,
                mRemoveButton,

                mFileExtensionField,

                mToolComboBox,
                mToolCommandField,
                mExecutableFileBrowserButton,
                mSaveToolButton
            };

            controls.AddRange(mTypeRadioButtonGroup.RadioButtons);

            return controls.ToArray();
        }

        void BuildComponents()
        {
            // Children are added top to bottom: title, table, buttons, explanation, input fields
            // and the error notification line.
            mTitle = GetTitle(mViewType);
            mTitleField = ControlBuilder.TextBlocks.CreateTextBlock(mTitle);
            mTitleField.TextWrapping = TextWrapping.Wrap;

            mToolCommandNotification = ControlBuilder.TextBlocks.CreateTextBlock();
            // The notification line shows only validation errors, so it uses the error brush.
            mToolCommandNotification.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Error);

            Children.Add(mTitleField);
            Children.Add(CreateTable());
            Children.Add(CreateButtons());
            Children.Add(ControlBuilder.TextBlocks.CreateTextBlock(GetExplanationText(mViewType)));
            Children.Add(CreateInputArea());
            Children.Add(mToolCommandNotification);

            // At first no row is selected, so the editing controls start out disabled and empty.
            DisableAll();
        }

        TreeDataGrid CreateTable()
        {
            // The table shows ToolData entries with columns chosen for the view type, and the
            // wrapper's FillEntriesAndSelectRows refills it.
            mToolsTable = new PlasticTable<ToolData>(
                ToolsTableDefinition.BuildColumns(mViewType),
                ToolsTableDefinition.BuildCellRenderFunction(),
                ToolsTableDefinition.BuildSearchValueFunction(),
                EqualityComparer<ToolData>.Default,
                ToolsTableDefinition.BuildColumnComparers(),
                ToolsTableDefinition.BuildFilterFunction(),
                0,
                string.Empty,
                true,
                ToolsTableDefinition.GetTableName(mViewType),
                new Thickness(1));

            // Row positions must equal list positions in the configurator, because every handler
            // uses the selected row index to address mToolsDataConfigurator.Tools; sorting would
            // break that match.
            mToolsTable.Table.CanUserSortColumns = false;

            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mToolsTable.Table.RowSelection, ToolsTable_SelectionChanged);

            mToolsTable.Table.Margin =
                new Thickness(0, UiConstants.SECTION_SPACE, 0, 1);

            mToolsTable.Table.Height = DEFAULT_TABLE_HEIGHT;

            return mToolsTable.Table;
        }

        Panel CreateButtons()
        {
            DockPanel result = new DockPanel();
            result.Margin = new Thickness(
                0, UiConstants.SECTION_SPACE, 0, UiConstants.WIDE_SPACE);

            mUpButton = ControlBuilder.Buttons.CreateButton(string.Empty);
            mUpButton.Content = ControlBuilder.Images.CreateImage(PlasticImages.GetImage(
                PlasticImages.Name.SortUp), 12);
            mEventExceptionsCatcher.SetClickEvent(mUpButton, UpButton_Click);
            mUpButton.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right;
            mUpButton.OpacityMask = ThemeBrushes.GetBrush(ThemeBrushes.Name.ImagesMask);

            mDownButton = ControlBuilder.Buttons.CreateButton(string.Empty);
            mDownButton.Content = ControlBuilder.Images.CreateImage(PlasticImages.GetImage(
                PlasticImages.Name.SortDown), 12);
            mEventExceptionsCatcher.SetClickEvent(mDownButton, DownButton_Click);
            mDownButton.Margin =
                new Thickness(UiConstants.ENTRY_SPACE, 0, 0, 0);
            mDownButton.OpacityMask = ThemeBrushes.GetBrush(ThemeBrushes.Name.ImagesMask);

            mAddButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.AddToolButton));
            mEventExceptionsCatcher.SetClickEvent(mAddButton, AddButton_Click);

            mAddButton.Margin =
                new Thickness(UiConstants.ENTRY_SPACE, 0, 0, 0);

            mRemoveButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.RemoveToolButton));
            mEventExceptionsCatcher.SetClickEvent(mRemoveButton, RemoveButton_Click);
            mRemoveButton.Margin =
                new Thickness(UiConstants.ENTRY_SPACE, 0, 0, 0);

            UniformControlWidth.MakeUniformWidths(new Button[] { mAddButton, mRemoveButton });

            // Up, Down and Remove act on a selected row, so they start out disabled until the
            // selection handler enables them.
            ControlArray.Disable(new Control[]
            {
                mUpButton,
                mDownButton,
                mRemoveButton
            });

            // Up is placed as the fill child and Down, Add and Remove as the trailing children of
            // the dock panel.
            result.AddChildren<Control>(
                null,
                null,
                mUpButton,
                new Control[] { mDownButton, mAddButton, mRemoveButton });

            return result;
        }

        Panel CreateInputArea()
        {
            Panel extensionPanel = CreateFileExtensionArea();
            Panel toolPopUpButtonPanel = CreateToolPopUpButtonArea();
            Panel toolCommandPanel = CreateToolCommandArea();

            return EntriesPacker.CreateVPanel(
                extensionPanel,
                toolPopUpButtonPanel,
                toolCommandPanel);
        }

        Panel CreateToolPopUpButtonArea()
        {
            TextBlock toolComboBoxTitle = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.Program));

            mToolComboBox = ControlBuilder.ComboBoxes.CreateComboBox(false);

            mToolComboBox.Width = 200;

            // mExternalToolInfos and the combo titles come from the same list in the same order,
            // which keeps indexes aligned for ToolPopUpButton_Changed.
            mExternalToolInfos = GetExternalToolValues(mViewType);

            List<string> toolTitles = mExternalToolInfos.ConvertAll<string>(
                (toolInfo) => toolInfo.Name);

            mToolComboBox.ItemsSource = toolTitles;

            // Starts on the custom definition entry, and this is set before the change handler is
            // attached, so it runs no handler.
            mToolComboBox.SelectedIndex = GetCustomToolIndex(
                (List<string>)mToolComboBox.ItemsSource);

            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mToolComboBox, ToolPopUpButton_Changed);

            return EntriesPacker.CreateHPanel(
                UiConstants.ENTRY_SPACE,
                toolComboBoxTitle,
                mToolComboBox);
        }

        Panel CreateToolCommandArea()
        {
            DockPanel result = new DockPanel();
            result.Margin = new Thickness(
                0, UiConstants.ENTRY_SPACE, 0, 0);

            mToolCommandField = ControlBuilder.TextBoxes.CreateTextBox();

            mToolCommandField.Watermark =
                PlasticLocalization.GetString(PlasticLocalization.Name.ExampleForTool);

            // Any edit of the command text enables Save through ToolCommandField_TextChanged.
            mEventExceptionsCatcher.SetObservableTextProperty(
                mToolCommandField, ToolCommandField_TextChanged);

            mExecutableFileBrowserButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Browse));

            mEventExceptionsCatcher.SetClickEvent(
                mExecutableFileBrowserButton, ExecutableFileBrowserButton_Click);

            mExecutableFileBrowserButton.Margin =
                new Thickness(UiConstants.ENTRY_SPACE, 0, 0, 0);

            mSaveToolButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Save));

            mEventExceptionsCatcher.SetClickEvent(mSaveToolButton, SaveToolButton_Click);

            mSaveToolButton.Margin =
                new Thickness(UiConstants.ENTRY_SPACE, 0, 0, 0);

            mHelpButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.InformationHelp),
                PlasticLocalization.GetString(PlasticLocalization.Name.ProgramHelpTooltip),
                UiConstants.HELP_BUTTON_SIDE);

            mEventExceptionsCatcher.SetClickEvent(mHelpButton, HelpButton_Click);

            mHelpButton.Margin =
                new Thickness(UiConstants.ENTRY_SPACE, 0, 0, 0);

            result.AddChildren<Control>(
                null,
                null,
                mToolCommandField,
                new Control[] { mExecutableFileBrowserButton, mSaveToolButton, mHelpButton });

            return result;
        }

        /// <summary>
        /// The four static helpers below pick a localized string by view type: Diff picks the diff
        /// variant and any other type picks the merge one.
        /// </summary>
        static string GetTitle(ToolsViewType viewType)
        {
            if (viewType == ToolsViewType.Diff)
                return PlasticLocalization.GetString(PlasticLocalization.Name.DiffProgramView);

            return PlasticLocalization.GetString(PlasticLocalization.Name.MergeProgramView);
        }

        static string GetExplanationText(ToolsViewType viewType)
        {
            if (viewType == ToolsViewType.Diff)
                return PlasticLocalization.GetString(PlasticLocalization.Name.DiffProgramDescription);

            return PlasticLocalization.GetString(PlasticLocalization.Name.MergeProgramDescription);
        }

        static string GetToolColumnName(ToolsViewType viewType)
        {
            if (viewType == ToolsViewType.Diff)
                return PlasticLocalization.GetString(PlasticLocalization.Name.DiffProgramHeader);

            return PlasticLocalization.GetString(PlasticLocalization.Name.MergeProgramHeader);
        }

        static string GetToolCommandHelp(ToolsViewType viewType)
        {
            if (viewType == ToolsViewType.Diff)
                return PlasticLocalization.GetString(PlasticLocalization.Name.DiffProgramCommandHelp);

            return PlasticLocalization.GetString(PlasticLocalization.Name.MergeProgramCommandHelp);
        }

        /// <summary>
        /// Refills the table from a copy of the list, so later changes to the configurator's list
        /// show up only after the next refill; a negative rowToSelect clears the selection instead
        /// of selecting a row.
        /// </summary>
        static void UpdateToolsData(
            PlasticTable<ToolData> toolsTable,
            List<ToolData> values,
            int rowToSelect)
        {
            toolsTable.FillEntriesAndSelectRows(new List<ToolData>(values), null, null);

            if (rowToSelect < 0)
            {
                toolsTable.Table.RowSelection.Clear();
                return;
            }

            DataGridOperations.SelectRow(toolsTable.Table, rowToSelect);
        }

        /// <summary>
        /// Finds the combo index for a parsed command. A blank program gives the custom index, and
        /// a default tool gives the default-selection index. Otherwise the first title that
        /// IsProgramForToolTitle matches is used, and the custom index when none matches. IndexOf
        /// gives -1 when a title is not among the items.
        /// </summary>
        static int GetSelectedExternalToolIndex(
            List<string> toolComboBoxItems,
            ToolCommand toolCommand)
        {
            int customToolIndex = GetCustomToolIndex(toolComboBoxItems);

            if (string.IsNullOrWhiteSpace(toolCommand.Program))
                return customToolIndex;

            if (IsDefaultTool(toolCommand))
                return GetDefaultToolIndex(toolComboBoxItems);

            // Reduces the program to its lower-case file name without extension; for example
            // "C:\Tools\MyTool.exe" becomes "mytool".
            toolCommand.Program = Path.GetFileNameWithoutExtension(
                toolCommand.Program).ToLower();

            for (int i = 0; i < toolComboBoxItems.Count; i++)
            {
                if (IsProgramForToolTitle(
                        toolCommand.Program, toolCommand.Arguments, toolComboBoxItems[i]))
                    return i;
            }

            return customToolIndex;
        }

        static bool IsDefaultTool(ToolCommand toolCommand)
        {
            return IsIntegratedDefaultTool(toolCommand) || IsStandaloneDefaultTool(toolCommand);
        }

        static bool IsIntegratedDefaultTool(ToolCommand toolCommand)
        {
            // The built-in merge path is recognised when the program equals the GUI executable
            // name and its arguments start with "xmerge".
            return toolCommand.Program == DiffMergeToolConfig.GetPlasticGuiExecutableName() &&
                toolCommand.Arguments.StartsWith("xmerge");
        }

        static bool IsStandaloneDefaultTool(ToolCommand toolCommand)
        {
            // Compared as given, with no case or path normalisation, against three fixed program
            // names.
            return toolCommand.Program == "mergetool" ||
                toolCommand.Program == "gtkmergetool" ||
                toolCommand.Program == "/usr/local/bin/macmergetool";
        }

        static int GetDefaultToolIndex(List<string> toolComboBoxItems)
        {
            return toolComboBoxItems.IndexOf(
                PlasticLocalization.GetString(PlasticLocalization.Name.DefaultSelection));
        }

        static int GetCustomToolIndex(List<string> toolComboBoxItems)
        {
            return toolComboBoxItems.IndexOf(
                PlasticLocalization.GetString(PlasticLocalization.Name.CustomDefinition));
        }

        static string GetTypeChooserTitle(ToolData toolData)
        {
            if (toolData.FileExtensions != "*")
                return PlasticLocalization.GetString(PlasticLocalization.Name.Extension);

            if (toolData.FileType == Codice.CM.Common.EnumRevisionType.eDirectory)
                return PlasticLocalization.GetString(PlasticLocalization.Name.Directory);

            return PlasticLocalization.GetString(PlasticLocalization.Name.AllFiles);
        }

        static bool IsProgramForToolTitle(
            string program,
            string args,
            string toolTitle)
        {
            // This title is matched by exact program name and is never matched by the text rules
            // below.
            if (toolTitle ==
                PlasticLocalization.GetString(PlasticLocalization.Name.AssetsSmartMergeTool))
                return program == UNITY_YAML_MERGE_EXECUTABLE_NAME;

            // With spaces removed and lower-cased, a title such as "My Tool" becomes "mytool", so
            // a program "mytool", or any substring of it, matches.
            string normalizedToolTitle = toolTitle.Replace(" ", "").ToLower();

            if (normalizedToolTitle.Contains(program))
                return true;

            if (string.IsNullOrEmpty(args))
                return false;

            // Otherwise the first space-separated argument must equal the normalised title
            // exactly; for args "mytool -x", firstArg is "mytool".
            string firstArg = args.Split(' ')[0];
            return normalizedToolTitle.Equals(firstArg);
        }

        /// <summary>
        /// Builds the combo's entries in display order: the custom script first, the merge-only
        /// entries when the view type is Merge, then entries that depend on the platform. For
        /// example, a Diff view on macOS gets four entries: custom, PlasticMerge, Kdiff3 and
        /// ExternalDiff.
        /// </summary>
        static List<ExternalToolInfo> GetExternalToolValues(ToolsViewType viewType)
        {
            List<ExternalToolInfo> externalToolValues = new List<ExternalToolInfo>();

            externalToolValues.Add(
                ExternalToolInfoFactory.GetExternalToolInfo(
                    viewType, ExternalTool.CustomScript));

            if (viewType == ToolsViewType.Merge)
            {
                externalToolValues.Add(
                    ExternalToolInfoFactory.GetExternalToolInfo(
                        viewType, ExternalTool.AssetsSmartMerge));

                if (PlatformIdentifier.IsMac() || PlatformIdentifier.IsWindows())
                {
                    externalToolValues.Add(
                        ExternalToolInfoFactory.GetExternalToolInfo(
                            viewType, ExternalTool.SimpleMerge));
                }
            }

            externalToolValues.Add(
                ExternalToolInfoFactory.GetExternalToolInfo(
                    viewType, ExternalTool.PlasticMerge));

            if (PlatformIdentifier.IsMac())
            {
                externalToolValues.Add(
                    ExternalToolInfoFactory.GetExternalToolInfo(
                        viewType, ExternalTool.Kdiff3));
            }

            externalToolValues.Add(
                ExternalToolInfoFactory.GetExternalToolInfo(
                    viewType, ExternalTool.ExternalDiff));

            return externalToolValues;
        }

        static bool ValidateToolCommandField(
            string toolCommandText,
            TextBlock toolCommandNotification,
            IExistFile existFile)
        {
            // A blank command fails without touching the notification, so an earlier message stays
            // on screen.
            if (string.IsNullOrWhiteSpace(toolCommandText))
                return false;

            ToolCommand toolCommand = ToolCommandParser.GetToolCommand(toolCommandText);

            // Default tools skip the path check; any other program must pass IsValidToolPath with
            // the injected existFile.
            if (IsDefaultTool(toolCommand) ||
                ToolCommandParser.IsValidToolPath(existFile, toolCommand.Program))
            {
                toolCommandNotification.Text = string.Empty;
                return true;
            }

            toolCommandNotification.Text =
                PlasticLocalization.GetString(PlasticLocalization.Name.ProgramPathDoesNotExist);
            return false;
        }

        /// <summary>
        /// Can be replaced through the ExistFile setter.
        /// </summary>
        IExistFile mExistFile = new ExistFile();
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        string mTitle;
        TextBlock mTitleField;
        TextBox mFileExtensionField;
        RadioButtonGroup mTypeRadioButtonGroup;
        ComboBox mToolComboBox;
        TextBox mToolCommandField;
        TextBlock mToolCommandNotification;
        Button mUpButton;
        Button mDownButton;
        Button mAddButton;
        Button mRemoveButton;
        Button mExecutableFileBrowserButton;
        Button mSaveToolButton;
        Button mHelpButton;
        /// <summary>
        /// Index-aligned with the combo items built in CreateToolPopUpButtonArea.
        /// </summary>
        List<ExternalToolInfo> mExternalToolInfos;
        PlasticTable<ToolData> mToolsTable;

        readonly Window mWindow;
        readonly ToolsViewType mViewType;
        readonly ToolsDataConfigurator mToolsDataConfigurator;

        /// <summary>
        /// Removed from the help text before it is shown.
        /// </summary>
        const string CM_HELP_INDENT = "            ";
        const int DEFAULT_TABLE_HEIGHT = 150;
        /// <summary>
        /// Compared with the program only after GetSelectedExternalToolIndex has lower-cased it and
        /// removed its directory and extension.
        /// </summary>
        const string UNITY_YAML_MERGE_EXECUTABLE_NAME = "unityyamlmerge";
    }
}
