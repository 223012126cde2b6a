// Stand-in for GluonGui's search of files: runs a search provider in the background and hands out its results as they come.
using System;
using System.Collections.Generic;
using System.Threading;

using Codice.Client.Common;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Search
{
    public class Searcher : ISearchNotifier
    {
        public void SetSearchProvider(ISearchProvider searchProvider)
        {
            mSearchProvider = searchProvider;
        }

        public void Start(string pattern)
        {
            SetCancelled(true);

            lock (mLock)
            {
                mResults.Clear();
                mException = null;
                mbCancelled = false;
                mbIsRunning = true;
            }

            ISearchProvider provider = mSearchProvider;
            new Thread(() => Run(provider, pattern)) { IsBackground = true }.Start();
        }

        public void SetCancelled(bool bCancelled)
        {
            lock (mLock)
                mbCancelled = bCancelled;
        }

        public Exception GetException()
        {
            lock (mLock)
                return mException;
        }

        public bool IsRunning()
        {
            lock (mLock)
                return mbIsRunning;
        }

        public List<SearchResult> GetSearchResults()
        {
            lock (mLock)
            {
                List<SearchResult> result = new List<SearchResult>(mResults);
                mResults.Clear();
                return result;
            }
        }

        void ISearchNotifier.NotifySearchResult(SearchResult searchResult)
        {
            lock (mLock)
                mResults.Add(searchResult);
        }

        bool ISearchNotifier.IsCancelled()
        {
            lock (mLock)
                return mbCancelled;
        }

        void Run(ISearchProvider provider, string pattern)
        {
            try
            {
                provider.StartSearch(pattern, this);
            }
            catch (Exception e)
            {
                lock (mLock)
                    mException = e;
            }
            finally
            {
                lock (mLock)
                    mbIsRunning = false;
            }
        }

        ISearchProvider mSearchProvider;
        Exception mException;
        bool mbCancelled;
        bool mbIsRunning;

        readonly List<SearchResult> mResults = new List<SearchResult>();
        readonly object mLock = new object();
    }
}
