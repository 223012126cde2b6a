using System;
using System.Collections.Generic;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using static AppUiFramework.DataGrid.ProcessDataGridEvent;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

using Codice.CM.Common.Checkin.Partial;

using PlasticGui;
using PlasticGui.WorkspaceWindow;

namespace GluonAvalonia.WorkspaceWindow.Views.Checkin.Dialogs
{
    /// <summary>
    /// Modal list of check-in conflicts with OK and Cancel buttons. The caller reads the close
    /// result (Ok or Cancel) to decide whether to go on.
    /// </summary>
    internal class CheckinConflictsDialog : PlasticDialog, IDisposable
    {
        internal PlasticTable<CheckinConflict> Table { get { return mConflictsTable; } }
        internal Button OkButton { get { return mOkButton; } }
        internal Button CancelButton { get { return mCancelButton; } }

        internal CheckinConflictsDialog(
            IList<CheckinConflict> conflicts,
            PlasticLocalization.Name dialogTitle,
            PlasticLocalization.Name dialogExplanation,
            PlasticLocalization.Name okButtonCaption)
        {
            Title = PlasticLocalization.GetString(dialogTitle);
            Width = DIALOG_WIDTH;

            // This must run before the table is filled, because it is what creates
            // mConflictsTable.
            BuildComponents(conflicts, dialogTitle, dialogExplanation, okButtonCaption);

            ((IPlasticTable<CheckinConflict>)mConflictsTable).FillEntriesAndSelectRows(
                conflicts, null, null);
        }

        /// <summary>
        /// Click handlers were attached through the catcher, so they are detached through it with
        /// the same delegates before the table is released.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mOkButton, OkButton_Click);

            mConflictsTable.Dispose();
        }

        void OkButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Ok);
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void BuildComponents(
            IList<CheckinConflict> conflicts,
            PlasticLocalization.Name dialogTitle,
            PlasticLocalization.Name dialogExplanation,
            PlasticLocalization.Name okButtonCaption)
        {
            // This sets the header text inside the dialog body, separate from the window Title set
            // in the constructor.
            SetTitle(PlasticLocalization.GetString(dialogTitle));
            SetExplanation(PlasticLocalization.GetString(dialogExplanation));

            mConflictsTable = new PlasticTable<CheckinConflict>(
                CheckinConflictsTableDefinition.BuildColumns(),
                CheckinConflictsTableDefinition.BuildCellRenderFunction(),
                CheckinConflictsTableDefinition.BuildSearchValueFunction(),
                EqualityComparer<CheckinConflict>.Default,
                CheckinConflictsTableDefinition.BuildColumnComparers(),
                null,
                1,
                PlasticLocalization.GetString(PlasticLocalization.Name.DescriptionHeader),
                true,
                CheckinConflictsTableDefinition.NAME,
                new Avalonia.Thickness(1),
                null);
            mConflictsTable.Table.Margin = new Thickness(0, 5, 0, 1);
            mConflictsTable.Table.Height = DEFAULT_TABLE_HEIGHT;

            AddComponents(mConflictsTable.Table);

            mOkButton = Buttons.CreatePrimaryButton(
PlasticLocalization.GetString(okButtonCaption));
            // IsDefault lets Enter trigger OK, and IsCancel below lets Escape trigger Cancel.
            mOkButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Click);

            mCancelButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            // OK is listed first, then Cancel.
            AddButtons(mOkButton, mCancelButton, null);
        }

        PlasticTable<CheckinConflict> mConflictsTable;
        Button mCancelButton;
        Button mOkButton;

        const int DIALOG_WIDTH = 750;
        const int DEFAULT_TABLE_HEIGHT = 150;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
