// Stand-in for the Codice merge library: the three contributors of a text merge read from their files, and the
// changes of the source and the destination against the base, merged on their own or reported as conflicts.
using System.Collections.Generic;
using System.IO;
using System.Text;

using Codice.Client.Common;

namespace Codice.CM.Client.Differences.Merge
{
    public class MergeInfo
    {
        public MergeFileContent BaseFile { get; }
        public MergeFileContent SrcFile { get; }
        public MergeFileContent DstFile { get; }
        public FileConflicts Conflicts { get; }

        public MergeInfo(MergeToolInfo toolInfo)
        {
            BaseFile = MergeFileContent.Read(toolInfo.Base.FileName, toolInfo.Base.Encoding);
            SrcFile = MergeFileContent.Read(toolInfo.Left.FileName, toolInfo.Left.Encoding);
            DstFile = MergeFileContent.Read(toolInfo.Right.FileName, toolInfo.Right.Encoding);
            Conflicts = FileConflicts.Calculate(
                BaseFile, SrcFile, DstFile, toolInfo.ComparisonMethod, toolInfo.bSplitConflictBlock);
        }
    }

    public class MergeFileContent
    {
        internal string Text { get; }
        internal List<string> Lines { get; }
        internal Encoding Encoding { get; }

        internal static MergeFileContent Read(string fileName, Encoding encoding)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return new MergeFileContent(string.Empty, encoding ?? EncodingManager.UTF8WithoutBOM);

            using (StreamReader reader = new StreamReader(fileName, encoding ?? EncodingManager.UTF8WithoutBOM, true))
            {
                string text = reader.ReadToEnd();
                return new MergeFileContent(text, reader.CurrentEncoding);
            }
        }

        internal string GetText(int line, int count)
        {
            StringBuilder result = new StringBuilder();

            for (int i = line; i < line + count; i++)
                AppendLine(result, Lines[i]);

            AppendLine(result, string.Empty);
            return result.ToString();
        }

        internal static void AppendLine(StringBuilder text, string line)
        {
            if (text.Length > 0 && text[text.Length - 1] != '\n' && text[text.Length - 1] != '\r')
                text.Append('\n');

            text.Append(line);
        }

        MergeFileContent(string text, Encoding encoding)
        {
            Text = text;
            Lines = LineDifferences.SplitLines(text);
            Encoding = encoding;
        }
    }
}
