// Stand-in for the Codice client file operations: makes a file writable before it is overwritten.
using System.IO;

namespace Codice.Client.Common
{
    public static class SaveFileOperations
    {
        public static void SetWritable(string fileName)
        {
            FileAttributes attributes = File.GetAttributes(fileName);

            if (attributes.HasFlag(FileAttributes.ReadOnly))
                File.SetAttributes(fileName, attributes & ~FileAttributes.ReadOnly);
        }
    }
}
