// Stand-in for the GUI logic library's lock rules: the rule a user picks for a path (its extension, name, directory
// or full path, or typed by hand), its check before the dialog closes, and the dialog that asks for it.
using System.IO;

namespace PlasticGui.WorkspaceWindow.Items.LockRules
{
    public class LockRuleData
    {
        public string Rule { get; }
        public bool IsOk { get; }

        public LockRuleData(string rule, bool isOk)
        {
            Rule = rule;
            IsOk = isOk;
        }
    }

    public interface IGetLockRuleDataDialog
    {
        LockRuleData GetLockRuleData(string path);
    }

    public static class LockRuleGenerator
    {
        public enum RuleType
        {
            Extension,
            Name,
            Directory,
            FullPath
        }

        public static string Build(string serverPath, RuleType type)
        {
            switch (type)
            {
                case RuleType.Extension:
                    return "*" + Path.GetExtension(serverPath);
                case RuleType.Name:
                    return Path.GetFileName(serverPath);
                case RuleType.Directory:
                    return Path.GetDirectoryName(serverPath).Replace('\\', '/').TrimEnd('/') + "/*";
                default:
                    return serverPath;
            }
        }
    }

    public static class LockRuleDataValidation
    {
        public static void AsyncValidation(
            LockRuleData data, IPlasticDialogCloser closer, IProgressControls progressControls)
        {
            if (string.IsNullOrWhiteSpace(data.Rule))
            {
                progressControls.ShowError(EMPTY_RULE_ERROR);
                return;
            }

            closer.CloseDialog();
        }

        const string EMPTY_RULE_ERROR = "The lock rule cannot be empty.";
    }
}
