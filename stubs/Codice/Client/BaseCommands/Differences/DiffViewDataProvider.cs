// Stand-in for the Codice differences data provider: the text of a side of a diff entry, a revision's content in
// the local store or a file on disk.
using System;
using System.IO;

using Codice.CM.Client.Gui;
using Codice.LocalStore;

namespace Codice.Client.BaseCommands.Differences
{
    public interface IDiffViewDataProvider
    {
        string GetText(string path, CodeReviewData side);
    }

    public class DiffViewDataProvider : IDiffViewDataProvider
    {
        string IDiffViewDataProvider.GetText(string path, CodeReviewData side)
        {
            byte[] content = side.bLocalData ?
                (File.Exists(path) ? File.ReadAllBytes(path) : null) :
                Store.Open().GetContent(side.Mount, side.Revision.Changeset, path);

            if (content == null || Array.IndexOf(content, (byte)0) >= 0)
                return null;

            using (StreamReader reader = new StreamReader(new MemoryStream(content), true))
                return reader.ReadToEnd();
        }
    }
}
