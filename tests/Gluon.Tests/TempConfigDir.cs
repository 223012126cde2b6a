/*
 * Gives each instance of a derived test class its own temporary folder with a config subfolder,
 * and points GLUON_CONFIG_DIR at that subfolder while the test runs; Dispose puts the previous
 * value back and deletes the folder. The collection attribute stops these classes from running in
 * parallel, because every thread in the process shares the variable.
 */
using System;
using System.IO;

using Xunit;

namespace Gluon.Tests
{
    [CollectionDefinition("GLUON_CONFIG_DIR", DisableParallelization = true)]
    public class ConfigDirCollection
    {
    }

    [Collection("GLUON_CONFIG_DIR")]
    public abstract class TempConfigDir : IDisposable
    {
        protected string TempDir { get { return mTempDir; } }
        protected string ConfigDir { get { return Path.Combine(mTempDir, "config"); } }

        protected TempConfigDir()
        {
            mOldConfigDir = Environment.GetEnvironmentVariable(CONFIG_DIR_VARIABLE);
            // The N format gives 32 hex digits with no hyphens, so each instance gets a folder
            // name of its own.
            mTempDir = Path.Combine(Path.GetTempPath(), "gluon-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ConfigDir);
            Environment.SetEnvironmentVariable(CONFIG_DIR_VARIABLE, ConfigDir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(CONFIG_DIR_VARIABLE, mOldConfigDir);
            // An IOException during the delete is ignored, so a file that is still held open
            // leaves the folder behind instead of failing the test.
            try
            {
                Directory.Delete(mTempDir, true);
            }
            catch (IOException)
            {
            }
        }

        readonly string mOldConfigDir;
        readonly string mTempDir;

        const string CONFIG_DIR_VARIABLE = "GLUON_CONFIG_DIR";
    }
}
