// Stand-in for PlasticGui's plastic links: the repository a plastic://server/repos/name/... link points to.
using System;

using Codice.CM.Common;

namespace PlasticGui
{
    public static class CreateRepSpecFromUri
    {
        public static RepositorySpec GetRepSpecFromUri(Uri uri)
        {
            string[] segments = uri.Segments;

            if (segments.Length < 3 || segments[1] != REPOS_SEGMENT)
                return null;

            return new RepositorySpec(Uri.UnescapeDataString(segments[2].TrimEnd('/')), uri.Authority);
        }

        const string REPOS_SEGMENT = "repos/";
    }
}
