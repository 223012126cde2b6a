/*
 * Exercises the local Store that answers Plastic.API calls in these tests. Files checked in from a
 * workspace are read back by repository, changeset id and repository path through a newly opened
 * Store, so data outlives a single Store instance. Checkin accepts paths relative to the workspace
 * root or absolute, and GetContent returns raw bytes that are decoded as UTF-8 here.
 */
using System;
using System.IO;
using System.Text;

using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui;

using Xunit;

namespace Gluon.Tests
{
    public class LocalStoreTests : TempConfigDir
    {

        [Fact]
        public void CheckedInFileIsFoundWhenTheStoreIsOpenedAgain()
        {
            RepositoryInfo repInfo = Plastic.API.CreateRepository("localhost:8087", "game");
            WorkspaceInfo wkInfo = Plastic.API.CreateWorkspace(
                "game_wk", Path.Combine(TempDir, "game_wk"), repInfo.GetRepSpec());

            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "readme.txt"), "hello");
            long changesetId = Store.Open().Checkin(
                wkInfo, new string[] { "readme.txt" }, "first file").ChangesetId;

            Store store = Store.Open();
            // The repository is resolved from a file inside the workspace, not from the workspace
            // object.
            RepositorySpec repSpec = Plastic.API.GetRepositorySpec(
                Plastic.API.GetWorkspaceFromPath(Path.Combine(wkInfo.ClientPath, "readme.txt")));

            Assert.Equal("game@localhost:8087", repSpec.ToString());
            Assert.Contains(repInfo, store.GetRepositories());
            ChangesetInfo changeset = store.GetChangeset(repSpec, changesetId);
            Assert.Equal("first file", changeset.Comment);
            Assert.Equal("hello", ReadContent(store, repSpec, changesetId, "/readme.txt"));
            // Querying by the changeset id must return exactly one object, equal to the one read
            // from the store.
            Assert.Equal(changeset, Assert.Single(Plastic.API.GetObjectsData(
                null, "localhost:8087", repInfo, new long[] { changeset.Id },
                new EnumDataType[] { EnumDataType.Changeset }, new ulong[] { })));
        }

        [Fact]
        public void DeletedFileIsGoneAtTheNewChangesetButReadableAtTheOldOne()
        {
            RepositorySpec repSpec = Plastic.API.CreateRepository("localhost:8087", "docs").GetRepSpec();
            WorkspaceInfo wkInfo = Plastic.API.CreateWorkspace(
                "docs_wk", Path.Combine(TempDir, "docs_wk"), repSpec);
            string filePath = Path.Combine(wkInfo.ClientPath, "notes", "a.txt");

            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            File.WriteAllText(filePath, "v1");
            // An absolute file path is accepted for checkin here.
            long added = Store.Open().Checkin(wkInfo, new string[] { filePath }, "add").ChangesetId;

            // The second workspace is created after the add, so it holds "v1" on disk and sits on
            // the "add" changeset.
            WorkspaceInfo otherWkInfo = Plastic.API.CreateWorkspace(
                "docs_wk2", Path.Combine(TempDir, "docs_wk2"), repSpec);

            File.Delete(filePath);
            long deleted = Store.Open().Checkin(wkInfo, new string[] { filePath }, "delete").ChangesetId;

            Store store = Store.Open();
            Assert.Equal("v1", File.ReadAllText(Path.Combine(otherWkInfo.ClientPath, "notes", "a.txt")));
            // A path that no longer exists at a changeset gives null content.
            Assert.Null(store.GetContent(repSpec, deleted, "/notes/a.txt"));
            Assert.Equal("v1", ReadContent(store, repSpec, added, "/notes/a.txt"));
            // otherWkInfo is still on the "add" changeset, older than the head, so its checkin is
            // refused with InvalidOperationException.
            Assert.Throws<InvalidOperationException>(
                () => store.Checkin(otherWkInfo, new string[] { "notes/a.txt" }, "stale"));
        }

        /// <summary>
        /// Encoding.GetString throws ArgumentNullException on null, so this helper is only used for
        /// paths that exist at the changeset.
        /// </summary>
        static string ReadContent(Store store, RepositorySpec repSpec, long changesetId, string path)
        {
            return Encoding.UTF8.GetString(store.GetContent(repSpec, changesetId, path));
        }
    }
}
