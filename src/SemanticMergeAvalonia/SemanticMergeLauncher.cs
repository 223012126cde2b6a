/*
 * Chooses between a semantic merge and a plain text merge. It builds a SemanticToolInfo from
 * either an argument string or a MergeToolInfo, then tries to start a language parser; if none is
 * available, the text merge window opens instead. With a parser, a MergeController builds the
 * merge source. Automatic or silent merges finish without a window, files that fail to parse or
 * rebuild go to a text merge tool, and all other cases show the semantic merge window as a dialog.
 * Success is judged by whether the first item's result file exists afterwards.
 */
using System.Threading.Tasks;

using Avalonia.Controls;

using Codice.Client.Common;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Client.Differences.Merge;
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;

using PlasticGui;

using SemanticMergeAvalonia.Merge;

using XMergeAvalonia;

using log4net;

using ILog = Codice.LogWrapper.ILog;

namespace SemanticMergeAvalonia
{
    public static class SemanticMergeLauncher
    {
        /// <summary>
        /// No MergeToolInfo exists on this path, so null is passed on as the merge tool info.
        /// </summary>
        internal static async Task<bool> LaunchFromArgs(
            Window owner,
            string arguments)
        {
            string[] args = ArgumentsParser.ParseArguments(arguments);

            SemanticToolInfo toolInfo = SemanticMergeToolInfoBuilder.BuildFromArguments(args);

            return await TryLaunchSemantic(owner, toolInfo, null);
        }

        internal static async Task<bool> LaunchFromMergeToolInfo(
            Window owner,
            MergeToolInfo mergeToolInfo)
        {
            SemanticToolInfo toolInfo = SemanticMergeToolInfoBuilder.BuildFromMergeInfo(mergeToolInfo);

            return await TryLaunchSemantic(owner, toolInfo, mergeToolInfo);
        }

        /// <summary>
        /// When no parser is obtained, the text merge window is used with the given mergeToolInfo,
        /// and its result is returned unchanged.
        /// </summary>
        internal static async Task<bool> TryLaunchSemantic(
            Window owner,
            SemanticToolInfo semanticToolInfo,
            MergeToolInfo mergeToolInfo)
        {
            IParser parser = null;

            if (!TryGetParser(semanticToolInfo, out parser))
                return await XMergeWindowLauncher.LaunchWait(owner, mergeToolInfo);

            return await Launch(owner, semanticToolInfo, parser, mergeToolInfo);
        }

        /// <summary>
        /// Returns true only when a non-null parser was created. An ExternalParserException whose
        /// message equals JVM_NOT_FOUND_MESSAGE is logged as a warning and turned into false. Any
        /// other message is rethrown, and other exception types propagate.
        /// </summary>
        internal static bool TryGetParser(SemanticToolInfo toolInfo, out IParser parser)
        {
            parser = null;

            try
            {
                parser = ParserUtils.InitParser(
                    toolInfo.FileLanguage,
                    toolInfo.ParserRunnerInfo,
                    toolInfo.IsExternalParserLogEnabled);

                return parser != null;
            }
            catch (ExternalParserException ex)
            {
                // The test is exact string equality, so the constant must match the thrown message
                // character for character.
                if (ex.Message != JVM_NOT_FOUND_MESSAGE)
                    throw;

                mLog.WarnFormat("Unable to launch semantic merge: jvm not found. " +
                    "Error [{0}].", ex.Message);
                return false;
            }
        }

        static async Task<bool> Launch(
            Window owner,
            SemanticToolInfo toolInfo,
            IParser parser,
            MergeToolInfo mergeToolInfo)
        {
            // The controller receives one executor each for automatic 3-way merges, interactive
            // 3-way merges, 2-way merges and differences.
            MergeController mergeController = new MergeController(
                toolInfo,
                parser,
                ColorConfiguration.Value,
                new Automatic3WayMergeExecutor(),
                new ThreeWayMergeExecutor(),
                new TwoWayMergeExecutor(),
                new DifferencesExecutor());

            // Must run before the checks below, which read MergeSource and its ErrorContainer.
            mergeController.BuildMergeSource();

            // When automatic or silent handling completes the merge, no window opens; the result
            // is only whether the result file exists.
            if (await AutomaticOrSilentMerge.Handle(toolInfo, mergeController, null))
                return ResultFileExists(toolInfo);

            // Any unparsed or unrebuilt file skips the semantic window entirely.
            if (mergeController.MergeSource.ErrorContainer.HasUnparsedFiles() ||
                mergeController.MergeSource.ErrorContainer.HasUnrebuiltFiles())
                return await LaunchWithParsingErrors(owner, toolInfo, mergeToolInfo, mergeController);

            await SemanticMergeWindowLauncher.ShowAsDialog(owner, mergeController);

            return ResultFileExists(toolInfo);
        }

        static async Task<bool> LaunchWithParsingErrors(
            Window owner,
            SemanticToolInfo toolInfo,
            MergeToolInfo xmergeToolInfo,
            MergeController mergeController)
        {
            // With a MergeToolInfo, the text merge window takes over and its result is returned.
            // Without one, the controller launches its own text tool and the result file is
            // checked.
            if (xmergeToolInfo != null)
            {
                return await XMergeWindowLauncher.LaunchWait(
                    owner, xmergeToolInfo);
            }

            ((ITextToolLauncher)mergeController).LaunchTextTool();

            return ResultFileExists(toolInfo);
        }

        /// <summary>
        /// Only the first ItemContributors entry's result file is checked.
        /// </summary>
        static bool ResultFileExists(SemanticToolInfo toolInfo)
        {
            return System.IO.File.Exists(toolInfo.ItemContributors[0].ResultFile);
        }

        static class SemanticMergeWindowLauncher
        {
            internal static async Task ShowAsDialog(
                Window owner,
                MergeController mergeController)
            {
                // Creates the semantic merge window around the controller; the returned task
                // completes when the modal dialog closes.
                MergeWindow mergeWindow = new SemanticMergeAvalonia.Merge.MergeWindow(
                    mergeController);

                await mergeWindow.ShowDialog(owner);
            }
        }

        public static class SemanticMergeToolInfoBuilder
        {
            internal static SemanticToolInfo BuildFromArguments(string[] args)
            {
                SemanticCommandLineArguments arguments = new SemanticCommandLineArguments(args);

                SemanticToolInfo toolInfo = CommandLineInfoParser.GetSemanticToolInfo(arguments);

                return toolInfo;
            }

            /// <summary>
            /// Defaults from the MergeToolInfo come first. The argument object is built from an
            /// empty array; only when it reports HasArguments are user settings parsed, against the
            /// default item contributors, and copied over the defaults.
            /// </summary>
            public static SemanticToolInfo BuildFromMergeInfo(MergeToolInfo mergeToolInfo)
            {
                SemanticToolInfo resultToolInfo = BuildDefaultToolInfo(mergeToolInfo);

                SemanticCommandLineArguments arguments = new SemanticCommandLineArguments(new string[0]);

                if (!arguments.HasArguments)
                    return resultToolInfo;

                SemanticToolInfo userToolInfo = CommandLineInfoParser.GetSemanticToolInfo(
                    arguments, resultToolInfo.ItemContributors, true);

                UpdateToolInfo(resultToolInfo, userToolInfo);

                return resultToolInfo;
            }

            /// <summary>
            /// Copies each listed setting from the config info over the result, whether or not it
            /// is null. The encoding is handled separately below.
            /// </summary>
            static void UpdateToolInfo(
                SemanticToolInfo resultToolInfo,
                SemanticToolInfo configToolInfo)
            {
                resultToolInfo.ExternalMergeTool = configToolInfo.ExternalMergeTool;
                resultToolInfo.ExternalDiffTool = configToolInfo.ExternalDiffTool;
                resultToolInfo.External2WayMergeTool = configToolInfo.External2WayMergeTool;
                resultToolInfo.TabSpaces = configToolInfo.TabSpaces;
                resultToolInfo.SetIncludeFormatChange(configToolInfo.IncludeFormatChange);
                resultToolInfo.MergeDeclarations = configToolInfo.MergeDeclarations;
                resultToolInfo.ProcessAllMerges = configToolInfo.ProcessAllMerges;
                resultToolInfo.IsAutomatic = configToolInfo.IsAutomatic;
                resultToolInfo.IsSilent = configToolInfo.IsSilent;
                resultToolInfo.NoLanguageWarning = configToolInfo.NoLanguageWarning;
                resultToolInfo.NoStructureWarning = configToolInfo.NoStructureWarning;
                resultToolInfo.NoJVMWarning = configToolInfo.NoJVMWarning;
                resultToolInfo.ParserRunnerInfo = configToolInfo.ParserRunnerInfo;

                // A null config encoding keeps the encoding already resolved for the items.
                if (configToolInfo.UserResultEncoding == null)
                    return;

                // When the encoding is unchanged, the per-item encodings are left alone.
                if (resultToolInfo.UserResultEncoding == configToolInfo.UserResultEncoding)
                    return;

                resultToolInfo.UserResultEncoding = configToolInfo.UserResultEncoding;

                // The user-chosen encoding now decides every item's result encoding, so any
                // earlier encoding conflict flag is cleared.
                foreach (ItemContributors itemContributors in resultToolInfo.ItemContributors)
                {
                    itemContributors.HasEncodingConflict = false;
                    itemContributors.ResultEncoding = resultToolInfo.UserResultEncoding;
                }
            }

            static SemanticToolInfo BuildDefaultToolInfo(MergeToolInfo mergeToolInfo)
            {
                // The language is detected from the file name of the Right side only.
                LanguageInfo languageInfo = LanguageInfo.GetLanguageInfo(
                    mergeToolInfo.Right.FileName);

                SemanticToolInfo toolInfo = new SemanticToolInfo();
                toolInfo.TabSpaces = 4;
                toolInfo.FileLanguage = languageInfo.Language;
                toolInfo.MergeDeclarations = true;
                toolInfo.IsAutomatic = BuildIsAutomatic(mergeToolInfo);
                toolInfo.IsSilent = mergeToolInfo.SilentMode;
                toolInfo.ExternalDiffTool = CommandLineInfoParser.GetDefaultExternalToolCommand(
                    ExternalToolType.Diff);
                toolInfo.ExternalMergeTool = CommandLineInfoParser.GetDefaultExternalToolCommand(
                    ExternalToolType.Merge);
                // Progress is copied only as its string, and stays null when no progress object is
                // present.
                toolInfo.Progress = mergeToolInfo.Progress != null ?
                    mergeToolInfo.Progress.ProgressString : null;
                toolInfo.ExtraInfo = mergeToolInfo.ExtraInfo;
                toolInfo.MergeInfoOutput = mergeToolInfo.MergeInfoOutput;

                // Maps Base to the ancestor, Left to the source and Right to the destination, with
                // a single item per tool info.
                ItemContributors itemContributors = BuildItemContributors(
                    mergeToolInfo.Base,
                    mergeToolInfo.Left,
                    mergeToolInfo.Right,
                    mergeToolInfo.ResultFile);

                toolInfo.ItemContributors.Add(itemContributors);

                toolInfo.UserResultEncoding = mergeToolInfo.UserResultEncoding;

                // Runs after the item is added and the user encoding is set, because it resolves
                // the result encoding for that item from the user encoding.
                CommandLineInfoParser.ObtainResultEncoding(
                    toolInfo.UserResultEncoding, itemContributors);

                // Only an unknown language looks up an external parser by extension. A known
                // language leaves ParserRunnerInfo unset, and an unknown one with no cached parser
                // path sets it to null.
                if (languageInfo.Language == Codice.Tree.Language.Unknown)
                    toolInfo.ParserRunnerInfo = BuildParserRunnerInfo(languageInfo.Extension);

                return toolInfo;
            }

            static ItemContributors BuildItemContributors(
                MergeFileInfo ancestor,
                MergeFileInfo src,
                MergeFileInfo dst,
                string resultPath)
            {
                SemanticContributorInfo ancestorContributor = BuildSemanticContributor(
                    ancestor.FileName, ancestor.SymbolicName, ancestor.Encoding);

                SemanticContributorInfo srcContributor = BuildSemanticContributor(
                    src.FileName, src.SymbolicName, src.Encoding);

                SemanticContributorInfo dstContributor = BuildSemanticContributor(
                    dst.FileName, dst.SymbolicName, dst.Encoding);

                return new ItemContributors(
                    ancestorContributor,
                    srcContributor,
                    dstContributor,
                    resultPath);
            }

            static SemanticContributorInfo BuildSemanticContributor(
                string path,
                string name,
                System.Text.Encoding encoding)
            {
                Codice.Tree.SemanticMergeFileInfo mergeFileInfo = new Codice.Tree.SemanticMergeFileInfo();
                mergeFileInfo.SymbolicName = name;
                mergeFileInfo.FileName = path;
                mergeFileInfo.Encoding = encoding;

                return new SemanticContributorInfo()
                {
                    FileInfo = mergeFileInfo
                };
            }

            static ParserRunnerInfo BuildParserRunnerInfo(string extension)
            {
                string parserPath = SemanticParserCache.GetParserPath(extension);

                // An empty or null cached path means no external parser is configured for this
                // extension.
                if (string.IsNullOrEmpty(parserPath))
                    return null;

                return ParserRunnerInfo.FromConfigurationLine(parserPath);
            }

            /// <summary>
            /// Pending always gives false and Automatic always gives true; any other resolution
            /// type falls back to the Automatic flag. Example: a resolution type that is neither,
            /// with Automatic set to true, returns true.
            /// </summary>
            static bool BuildIsAutomatic(MergeToolInfo mergeToolInfo)
            {
                if (mergeToolInfo.MergeResolutionType == MergeResolutionType.Pending)
                    return false;

                if (mergeToolInfo.MergeResolutionType == MergeResolutionType.Automatic)
                    return true;

                return mergeToolInfo.Automatic;
            }
        }

        /// <summary>
        /// Compared by exact equality in TryGetParser, so this text must not be edited
        /// independently of the thrown message.
        /// </summary>
        const string JVM_NOT_FOUND_MESSAGE =
            "The Java virtual machine couldn't be found. \n" +
            "Please check that a JVM version 8 or higher is installed and the location exists in the system path environment variable. " +
            "You can use the -vm command line argument in the semanticmergetool.conf file if you prefer to specify a JVM of your choice explicitly.";

        static readonly ILog mLog = Codice.LogWrapper.LogManager.GetLogger("SemanticMergeLauncher");
    }
}
