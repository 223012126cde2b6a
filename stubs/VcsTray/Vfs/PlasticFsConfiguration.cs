// Stand-in for the dynamic workspace file system's configuration: the settings its command line can change.
using System;

namespace VcsTray.Vfs
{
    public class PlasticFsConfiguration
    {
        public bool GenerateAccessBindings = true;
        public bool EnablePredictiveDownload = true;
        public bool EnableDefenderExclusions = true;
        public string StorageBasePath;
        public int InitialSizeToDownloadInGb;
        public short DownloadThreadsCount;
        public int CacheMaxSizeInGb;
        public int CacheFreePercentageIfTooBig;
        public TimeSpan CacheAutoSavePeriod;
        public TimeSpan CacheOutOfDiskCleanPeriod;
        public TimeSpan CacheSizeLimitCleanPeriod;
        public TimeSpan CacheRebuildFromDiskPeriod;
        public TimeSpan WorkspaceContentAutoSavePeriod;
        public TimeSpan DeletedWorkspaceStoragePeriod;
        public TimeSpan CorrelatedAccessThreshold;
        public TimeSpan AccessBindingsBuildPeriod;
        public TimeSpan ModelExpirationTime;
        public TimeSpan EvaluateModelsPeriod;
        public int MaxPredictedFiles;
    }
}
