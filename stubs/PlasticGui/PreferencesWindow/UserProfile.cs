// Stand-in for PlasticGui's user profile logic: the results of a profile form, their check and layout, and the profile of a
// server kept in profiles/ of the client config folder (the local store's servers define no profile fields).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

using Codice.Client.Common;

using WebAdmin.WebApi.Controllers.ConfigUi;

namespace PlasticGui.Profile
{
    public static class ProfileUIResult
    {
        public static List<object> Build(List<object> uiTemplateEntries)
        {
            return uiTemplateEntries.Select(BuildResult).ToList();
        }

        static object BuildResult(object entry)
        {
            if (entry is Input input)
                return new InputResult { Name = input.Name, Value = input.Value };

            if (entry is Combobox combobox)
                return new ComboboxResult { Name = combobox.Name, Value = combobox.SelectedIndex < 0 ?
                    null : combobox.Values[combobox.SelectedIndex] };

            return new GroupResult { Items = Build(((Group)entry).UIElements) };
        }
    }

    public static class ProfileUIResultValidator
    {
        public static bool IsValid(List<object> results, out string errorMessage)
        {
            errorMessage = null;

            if (results.OfType<InputResult>().All(result => !string.IsNullOrWhiteSpace(result.Value)))
                return true;

            errorMessage = PlasticLocalization.GetString(PlasticLocalization.Name.EmptyProfileConfiguration);
            return false;
        }
    }

    public static class ProfileUILayout
    {
        public static bool ShouldAddPadding(List<object> uiTemplateEntries, int index, int nameSize)
        {
            return index > 0 && uiTemplateEntries[index - 1] is Group;
        }
    }

    public static class ConvertInput
    {
        public static bool ToBool(Input input)
        {
            return bool.TryParse(input.Value, out bool result) && result;
        }
    }
}

namespace PlasticGui.PreferencesWindow.UserProfilePanelOperations
{
    public interface IUserProfilePanel
    {
        void Fill(List<object> uiTemplateEntries);
        void Clear();
        void ClearUserProfileDirty();
    }

    public static class UserProfilePanelOperations
    {
        public static void Refresh(string server, IProgressControls progressControls, IUserProfilePanel panel)
        {
            panel.Fill(new List<object>());
        }

        public static void Save(
            string server,
            List<object> profileResult,
            IProgressControls progressControls,
            IUserProfilePanel panel,
            IPlasticDialogCloser dialog)
        {
            string path = Path.Combine(ClientConfigFolder.Get(), PROFILES_FOLDER,
                string.Concat(server.Split(Path.GetInvalidFileNameChars())) + ".conf");

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(profileResult));

            panel.ClearUserProfileDirty();
            dialog.CloseDialog();
        }

        const string PROFILES_FOLDER = "profiles";
    }
}
