/*
 * Reads command-line arguments in two independent passes over the same array. One pass fills a
 * CommandLineArgs with file paths, the debug print level and the single-workspace selectors; the
 * other overrides fields of an existing PlasticFsConfiguration. Flags are matched
 * case-insensitively, and any flag a pass does not know is skipped, so each pass ignores the other
 * pass's flags. A flag that takes a value consumes the next argument, whatever that argument looks
 * like, so "--drive --tree" sets Drive to "--tree".
 */
using System;

namespace VcsTray.Vfs
{
    internal class CommandLineArgs
    {
        public CommandLineArgs()
        {
        }

        /// <summary>
        /// -1 is the value kept when --unitydebugprintlevel is absent.
        /// </summary>
        internal int UnityDebugPrintLevel = -1;

        internal string PlasticFsConf;
        internal string ClientConf;
        internal string PlasticWorkspacesFilePath;
        /// <summary>
        /// Set to true as soon as any of --wkid, --drive, --mount or --tree is seen.
        /// </summary>
        internal bool IsSingleWorkspaceMode;
        internal string Drive;
        internal string Spec;
        internal Guid WorkspaceId;

        internal static CommandLineArgs ParseCommandLineArgs(string[] args)
        {
            CommandLineArgs result = new CommandLineArgs();
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                // Lower-casing makes the flags case-insensitive; an unknown argument, including a
                // value that belongs to a flag of the other pass, matches no case and is skipped.
                switch (arg.ToLower())
                {
                    case "--unitydebugprintlevel":
                        // ++i moves past the value so it is never examined as a flag: for
                        // ["--drive", "X:", "--tree", "s"] the loop reads the flag at 0, the value
                        // at 1, the flag at 2 and the value at 3. A repeated flag overwrites the
                        // earlier value.
                        result.UnityDebugPrintLevel = GetInt(args, ++i);
                        break;
                    case "--plasticfsconf":
                        result.PlasticFsConf = GetString(args, ++i);
                        break;
                    case "--clientconf":
                        result.ClientConf = GetString(args, ++i);
                        break;
                    case "--plasticworkspaces":
                        result.PlasticWorkspacesFilePath = GetString(args, ++i);
                        break;
                    case "--wkid":
                        result.IsSingleWorkspaceMode = true;
                        result.WorkspaceId = GetGuid(args, ++i);
                        break;
                    case "--drive":
                    // --mount is an alias of --drive and sets the same field.
                    case "--mount":
                        result.IsSingleWorkspaceMode = true;
                        result.Drive = GetString(args, ++i);
                        break;
                    case "--tree":
                        result.IsSingleWorkspaceMode = true;
                        result.Spec = GetString(args, ++i);
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Config fields stay untouched unless their flag appears; the three switch-off flags take
        /// no value and can only set false.
        /// </summary>
        internal static void UpdateConfigFromArgs(PlasticFsConfiguration config, string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                switch (arg.ToLower())
                {
                    case "--skipgenerateaccessbindings":
                        config.GenerateAccessBindings = false;
                        break;
                    case "--nopredictivedownload":
                        config.EnablePredictiveDownload = false;
                        break;
                    case "--disabledefenderexclusions":
                        config.EnableDefenderExclusions = false;
                        break;
                    case "--cachepath":
                        config.StorageBasePath = GetString(args, ++i);
                        break;
                    case "--initialsizetodownloadingb":
                        config.InitialSizeToDownloadInGb = GetInt(args, ++i);
                        break;
                    case "--downloadthreads":
                        // Parsed as a 16-bit value, so a number outside -32768..32767 makes
                        // Int16.Parse throw OverflowException.
                        config.DownloadThreadsCount = GetShort(args, ++i);
                        break;
                    case "--cachemaxsizeingb":
                        config.CacheMaxSizeInGb = GetInt(args, ++i);
                        break;
                    case "--cachefreepercentageiftoobig":
                        config.CacheFreePercentageIfTooBig = GetInt(args, ++i);
                        break;
                    case "--cacheautosaveperiodinmin":
                        // Periods are given in whole units and converted here, using the unit
                        // named in the flag: "--cacheautosaveperiodinmin 15" gives a 15-minute
                        // TimeSpan, and the day, second and hour flags work the same way.
                        config.CacheAutoSavePeriod = TimeSpan.FromMinutes(GetInt(args, ++i));
                        break;
                    case "--cacheoutofdiskcleanperiodinmin":
                        config.CacheOutOfDiskCleanPeriod = TimeSpan.FromMinutes(GetInt(args, ++i));
                        break;
                    case "--cachesizelimitcleanperiodinmin":
                        config.CacheSizeLimitCleanPeriod = TimeSpan.FromMinutes(GetInt(args, ++i));
                        break;
                    case "--cacherebuildfromdiskperiodinmin":
                        config.CacheRebuildFromDiskPeriod = TimeSpan.FromMinutes(GetInt(args, ++i));
                        break;
                    case "--autosaveperiodinmin":
                        config.WorkspaceContentAutoSavePeriod = TimeSpan.FromMinutes(GetInt(args, ++i));
                        break;
                    case "--deletedworkspacestorageperioddays":
                        config.DeletedWorkspaceStoragePeriod = TimeSpan.FromDays(GetInt(args, ++i));
                        break;
                    case "--accessthresholdinsec":
                        config.CorrelatedAccessThreshold = TimeSpan.FromSeconds(GetInt(args, ++i));
                        break;
                    case "--accessbindingsbuildperiodinmin":
                        config.AccessBindingsBuildPeriod = TimeSpan.FromMinutes(GetInt(args, ++i));
                        break;
                    case "--modelexpirationtimeinhours":
                        config.ModelExpirationTime = TimeSpan.FromHours(GetInt(args, ++i));
                        break;
                    case "--evaluatemodelsperiodinmins":
                        config.EvaluateModelsPeriod = TimeSpan.FromMinutes(GetInt(args, ++i));
                        break;
                    case "--maxpredictedfiles":
                        config.MaxPredictedFiles = GetInt(args, ++i);
                        break;
                }
            }
        }

        static string GetString(string[] args, int index)
        {
            // Returns null when the flag is the last argument and has no value after it.
            if (index < args.Length)
                return args[index];
            return null;
        }

        static int GetInt(string[] args, int index)
        {
            // Int32.Parse throws on non-numeric text, and when the value is missing, parsing null
            // throws ArgumentNullException, so a trailing numeric flag ends the whole pass with an
            // exception.
            if (index < args.Length)
                return Int32.Parse(args[index]);
            return Int32.Parse(null);
        }

        static short GetShort(string[] args, int index)
        {
            if (index < args.Length)
                return Int16.Parse(args[index]);
            return Int16.Parse(null);
        }

        static Guid GetGuid(string[] args, int index)
        {
            // GUIDs follow the same rule: a badly formatted value throws FormatException, and a
            // missing one throws ArgumentNullException.
            if (index < args.Length)
                return Guid.Parse(args[index]);
            return Guid.Parse((string)null);
        }
    }
}
