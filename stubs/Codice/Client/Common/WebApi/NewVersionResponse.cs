// Stand-in for the web REST API's answer about the last version: the version the client configuration names and its notes and links.
using System;

namespace Codice.Client.Common.WebApi.Responses
{
    public class NewVersionResponse
    {
        public string Version { get; set; }
        public DateTime ReleaseDate { get; set; }
        public int VersionsBehind { get; set; } = 1;
        public string ReleaseNotes { get; set; } = string.Empty;
        public string DownloadLink { get; set; }
        public string ReleaseNotesLink { get; set; }
    }
}
