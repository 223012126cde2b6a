/*
 * Writes the merge result document to disk, leaving out the lines the merge marked as removed. The
 * public SaveAs makes sure the file exists. The private overload then clears the file's read-only
 * state and overwrites it line by line, in the requested encoding or in the default one.
 */
using System.IO;
using System.Text;
using System.Collections.Generic;

using AvaloniaEdit.Document;

using Codice.CM.Client.Differences.Graphic;
using Codice.Client.Common;

namespace XMergeAvalonia
{
    internal static class ResultContent
    {
        internal static void SaveAs(
            TextDocument fileContent,
            string fileName,
            Encoding encoding,
            List<int> removedLines)
        {
            // The file is created and closed at once so that SetWritable below has an existing
            // file to act on.
            if (!File.Exists(fileName))
            {
                FileStream file = File.Create(fileName);
                file.Close();
            }

            SaveAs(fileName, fileContent, encoding, removedLines);
        }

        static void SaveAs(
            string fileName,
            TextDocument fileContent,
            Encoding encoding,
            List<int> removedLines)
        {
            SaveFileOperations.SetWritable(fileName);

            Encoding encodingToUse = encoding != null ? encoding : EncodingManager.DefaultEncoding;
            using (StreamWriter sw = new StreamWriter(fileName, false, encodingToUse))
            {
                // Each line is written together with its own delimiter, so the original line
                // endings are kept. For example, removedLines containing 0 skips DocumentLine 1,
                // the first line, along with its line break.
                foreach (DocumentLine line in fileContent.Lines)
                {
                    // subtract 1 because the removelines start at line 0 while the lines start at one
                    if (removedLines.Contains(line.LineNumber - 1))
                    {
                        continue;
                    }

                    sw.Write(fileContent.GetText(line.Offset, line.Length + line.DelimiterLength));
                }
            }
        }
    }
}
