// Stand-in for PlasticGui's new-name dialog logic: the title per case, and the check of a new file or folder name in
// a workspace folder (refused when empty, invalid or already there).
using System.IO;

namespace PlasticGui.WorkspaceWindow.Items
{
    public class NewNameData
    {
        public readonly string OldName;
        public readonly string NewName;
        public readonly string ParentPath;
        public readonly bool IsDirectory;

        public NewNameData(string oldName, string newName, string parentPath, bool bIsDirectory)
        {
            OldName = oldName;
            NewName = newName;
            ParentPath = parentPath;
            IsDirectory = bIsDirectory;
        }
    }

    public static class NewNameUserInfo
    {
        public static PlasticLocalization.Name GetTitle(bool bIsCreation, bool bIsDirectory)
        {
            if (!bIsCreation)
                return PlasticLocalization.Name.Rename;

            return bIsDirectory ?
                PlasticLocalization.Name.NewDirectoryMenu :
                PlasticLocalization.Name.NewFileMenu;
        }
    }

    public static class NewNameValidation
    {
        public static void AsyncValidation(
            NewNameData data, IPlasticDialogCloser closer, IProgressControls progressControls)
        {
            string error = GetError(data);

            if (error != null)
            {
                progressControls.ShowError(error);
                return;
            }

            closer.CloseDialog();
        }

        static string GetError(NewNameData data)
        {
            if (string.IsNullOrEmpty(data.NewName))
                return EMPTY_NAME_ERROR;

            if (data.NewName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ||
                data.NewName.IndexOfAny(new char[] { '/', '\\' }) >= 0 ||
                data.NewName == "." || data.NewName == "..")
                return string.Format(INVALID_NAME_ERROR, data.NewName);

            string path = Path.Combine(data.ParentPath, data.NewName);

            if (File.Exists(path) || Directory.Exists(path))
                return string.Format(EXISTING_NAME_ERROR, data.NewName);

            return null;
        }

        const string EMPTY_NAME_ERROR = "The name cannot be empty.";
        const string INVALID_NAME_ERROR = "'{0}' is not a valid name.";
        const string EXISTING_NAME_ERROR = "An item named '{0}' already exists.";
    }
}
