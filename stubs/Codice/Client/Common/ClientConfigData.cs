// Stand-in for the Codice client configuration data: the workspace, update, merge, tools and extension settings of client.conf.
using System.Collections.Generic;
using System.Text.Json.Serialization;

using Codice.CM.Common;

namespace Codice.Client.Common
{
    public enum UserAction
    {
        DoNothing,
        ShowMessage,
        ApplyPendingChangesToDestination,
        ShelvePendingChanges
    }

    public class ExtensionConfig
    {
        public string AssemblyFile { get; set; }
    }

    public class ToolData
    {
        public EnumRevisionType FileType { get; set; }
        public string FileExtensions { get; set; }
        public string[] Tools { get; set; }
    }

    public class ClientConfigData
    {
        [JsonIgnore]
        public string WorkspaceServer { get; set; }
        public string Language { get; set; }
        public ExtensionConfig[] Extensions { get; set; }
        public List<ToolData> DiffTools { get; set; }
        public List<ToolData> MergeTools { get; set; }
        public bool MergeWithPendingChanges { get; set; } = true;
        public UserAction PendingChangesOnSwitchAction { get; set; } = UserAction.ShowMessage;
        public bool KeepFilesAsReadOnly { get; set; }
        public bool CheckFileContentForChanged { get; set; }
        public bool KeepRevisionFileDate { get; set; }
        public bool SupportSmbWorkspaces { get; set; }
        public bool SameFileDifferentCaseError { get; set; } = true;
        public long MaxPreviewFileSize { get; set; } = 10 * 1024 * 1024;

        public void SetMergeWithPendingChanges(bool value)
        {
            MergeWithPendingChanges = value;
        }

        public void SetPendingChangesOnSwitchAction(UserAction value)
        {
            PendingChangesOnSwitchAction = value;
        }

        public bool GetKeepFilesAsReadOnly()
        {
            return KeepFilesAsReadOnly;
        }

        public void SetKeepFilesAsReadOnly(bool value)
        {
            KeepFilesAsReadOnly = value;
        }

        public bool GetCheckFileContentForChanged()
        {
            return CheckFileContentForChanged;
        }

        public void SetCheckFileContentForChanged(bool value)
        {
            CheckFileContentForChanged = value;
        }

        public bool GetKeepRevisionFileDate()
        {
            return KeepRevisionFileDate;
        }

        public void SetKeepOriginalCreationFileDate(bool value)
        {
            KeepRevisionFileDate = value;
        }

        public bool GetSupportSmbWorkspaces()
        {
            return SupportSmbWorkspaces;
        }

        public void SetSupportSmbWorkspaces(bool value)
        {
            SupportSmbWorkspaces = value;
        }

        public bool GetSameFileDifferentCaseError()
        {
            return SameFileDifferentCaseError;
        }

        public void SetSameFileDifferentCase(bool value)
        {
            SameFileDifferentCaseError = value;
        }
    }
}
