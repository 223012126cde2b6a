// Stand-in for Gluon's check-in view logic: the operations of its pending change menu and which of them apply to the
// selected changes.
using System;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using PlasticGui.WorkspaceWindow.PendingChanges;

namespace GluonGui.WorkspaceWindow.Views.Checkin
{
    public interface ICheckinViewMenuOperations
    {
        SelectedChangesGroupInfo GetSelectedChangesGroupInfo();
        void UndoChanges();
        void Checkout();
        void Delete();
        void CopyFilePath(bool relativePath);
        void Diff();
    }

    [Flags]
    public enum CheckinViewMenuOperations
    {
        None = 0,
        UndoChanges = 1,
        Checkout = 2,
        Delete = 4,
        CopyPath = 8,
        Diff = 16
    }

    public static class CheckinViewMenuUpdater
    {
        public static CheckinViewMenuOperations GetAvailableMenuOperations(SelectedChangesGroupInfo info)
        {
            if (info.SelectedCount == 0)
                return CheckinViewMenuOperations.None;

            CheckinViewMenuOperations result = CheckinViewMenuOperations.CopyPath;

            if (info.SelectedChanges.Any(change => change.Type != ChangeType.Private))
                result |= CheckinViewMenuOperations.UndoChanges | CheckinViewMenuOperations.Checkout;

            if (info.SelectedChanges.Any(change => File.Exists(change.Path) || Directory.Exists(change.Path)))
                result |= CheckinViewMenuOperations.Delete;

            if (info.SelectedCount == 1 && info.SelectedChanges[0].Type == ChangeType.Changed)
                result |= CheckinViewMenuOperations.Diff;

            return result;
        }
    }
}
