/*
 * Loads and stores find-in-files options in a configuration file, with one section per workspace
 * id so each workspace keeps its own choices. Each option is a separate key in that section; enums
 * are written by name and extensions as one comma-joined string. Saving sets all five keys first
 * and then writes the file once.
 */
using System;
using System.Collections.Generic;

using PlasticGui;
using PlasticGui.WorkspaceWindow.FindInFiles;

using Codice.Utils;

namespace PlasticAvalonia.WorkspaceWindow.FindInFiles
{
    public static class FindInFilesSettings
    {
        public static FindInFilesOptions GetFindInFilesSettings(string configFile, string wkId)
        {
            // Reading and saving look up the same section, so keys written for one workspace id
            // are read back only for that id.
            ConfigurationSection section = ConfigurationManager.GetSection(configFile, wkId.ToString());

            return new FindInFilesOptions
            {
                SearchTerm = GetSearchTermSetting(section),
                IsMatchCase = GetIsMatchCaseSetting(section),
                TargetFiles = GetTargetFilesSetting(section),
                TargetRevision = GetTargetRevisionSetting(section),
                Extensions = GetExtensionsSetting(section)
            };
        }

        public static void SaveFindInFilesSettings(
            string configFile, string wkId, FindInFilesOptions value)
        {
            ConfigurationSection section = ConfigurationManager.GetSection(configFile, wkId.ToString());

            SaveSearchTermSetting(section, value.SearchTerm);
            SaveIsMatchCaseSetting(section, value.IsMatchCase);
            SaveTargetFilesSetting(section, value.TargetFiles);
            SaveTargetRevisionSetting(section, value.TargetRevision);
            SaveExtensionsSetting(section, value.Extensions);

            // Written once, after all five keys are set, so the file is saved with the complete
            // set of options.
            ConfigurationManager.Save(configFile);
        }

        static string GetSearchTermSetting(ConfigurationSection section)
        {
            return section.GetString(SearchTermSetting);
        }

        static bool GetIsMatchCaseSetting(ConfigurationSection section)
        {
            // A missing key reads as false.
            return section.GetBool(IsMatchCaseSetting, false);
        }

        static EnumTargetFiles GetTargetFilesSetting(ConfigurationSection section)
        {
            EnumTargetFiles result;
            // The TryParse result is ignored: a missing or unrecognized value leaves result at its
            // default, the enum's zero value. A name written by SaveTargetFilesSetting parses back
            // to the same member.
            Enum.TryParse(section.GetString(TargetFilesSetting), out result);

            return result;
        }

        static EnumTargetRevision GetTargetRevisionSetting(ConfigurationSection section)
        {
            EnumTargetRevision result;
            // As with target files, this falls back to the zero value when the stored text does
            // not parse.
            Enum.TryParse(section.GetString(TargetRevisionSetting), out result);

            return result;
        }

        static List<string> GetExtensionsSetting(ConfigurationSection section)
        {
            return ConvertSetting.ToList(section.GetString(ExtensionsSetting), EXTENSIONS_SEPARATOR);
        }

        static void SaveSearchTermSetting(ConfigurationSection section, string value)
        {
            section.SetString(SearchTermSetting, value);
        }

        static void SaveIsMatchCaseSetting(ConfigurationSection section, bool value)
        {
            section.SetBool(IsMatchCaseSetting, value);
        }

        static void SaveTargetFilesSetting(ConfigurationSection section, EnumTargetFiles value)
        {
            section.SetString(TargetFilesSetting, value.ToString());
        }

        static void SaveTargetRevisionSetting(ConfigurationSection section, EnumTargetRevision value)
        {
            section.SetString(TargetRevisionSetting, value.ToString());
        }

        static void SaveExtensionsSetting(ConfigurationSection section, List<string> value)
        {
            section.SetString(ExtensionsSetting, ConvertSetting.ToString(value, EXTENSIONS_SEPARATOR));
        }

        /// <summary>
        /// Separator for the stored extension list; the dialog's display text uses its own ", "
        /// join.
        /// </summary>
        const string EXTENSIONS_SEPARATOR = ",";

        /// <summary>
        /// Key names inside each workspace section; changing them leaves previously saved values
        /// unread.
        /// </summary>
        const string SearchTermSetting = "findinfiles.searchterm";
        const string IsMatchCaseSetting = "findinfiles.ismatchcase";
        const string TargetFilesSetting = "findinfiles.targetfiles";
        const string TargetRevisionSetting = "findinfiles.targetrevision";
        const string ExtensionsSetting = "findinfiles.extensions";
    }
}
