// Stand-in for the ImagesGui properties diff: writes both images' properties to temporary files to diff them as text.
using System.IO;

using Codice.CM.Client.Differences.Graphic;

namespace ImagesGui.ImageDiff
{
    public static class ImagesPropertiesDiff
    {
        public static DiffViewerData GetPropertiesDiff(
            string leftImageProperties, string rightImageProperties,
            string leftSymbolicName, string rightSymbolicName)
        {
            DiffViewerData result = new DiffViewerData();
            FillEntry(result.Left, leftImageProperties, leftSymbolicName);
            FillEntry(result.Right, rightImageProperties, rightSymbolicName);
            return result;
        }

        public static void CleanTempFiles(DiffViewerData propertiesDiff)
        {
            File.Delete(propertiesDiff.Left.File);
            File.Delete(propertiesDiff.Right.File);
        }

        static void FillEntry(EntryData entry, string properties, string symbolicName)
        {
            entry.File = Path.GetTempFileName();
            entry.SymbolicName = symbolicName;
            File.WriteAllText(entry.File, properties ?? string.Empty);
        }
    }
}
