/*
 * Runs a query for a workspace on a background waiter, then fills a table with the results and
 * selects the requested rows. A flag blocks a second fill while one is still running. When the
 * result covers exactly one repository, its spec is kept and returned through IGetRepositorySpec.
 */
using System.Collections.Generic;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews;

namespace GluonAvalonia.WorkspaceWindow.Views.Undelete
{
    internal class FillDeletedItemsTable : IGetRepositorySpec
    {
        internal bool IsUpdating { get { return mbIsUpdating; } }

        internal void FillTable(
            WorkspaceInfo wkInfo,
            IGetFilterText getFilterText,
            IPlasticTable<object> table,
            List<object> shelvesToSelect,
            string query,
            IProgressControls progressControls)
        {
            // A call made while a query is still pending is dropped rather than queued, so the
            // caller's query and selection are lost.
            if (mbIsUpdating)
                return;

            mbIsUpdating = true;

            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.ProgressQueryInProgress));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            QueryResult queryResult = null;

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // This runs on the waiter's thread. queryResult is a captured local that is
                    // read later in the completion delegate.
                    queryResult = PlasticGui.Plastic.API.FindQuery(wkInfo, query);
                },
                /*afterOperationDelegate*/ delegate
                {
                    try
                    {
                        // On failure queryResult may still be null, so the method returns before
                        // reading it. The finally block still hides the progress and clears the
                        // flag.
                        if (waiter.Exception != null)
                        {
                            ExceptionsHandler.DisplayException(waiter.Exception);
                            return;
                        }

                        // With more than one repository the extended builder is used, which suits
                        // rows from several repositories.
                        List<object> items = queryResult.RepInfos.Length > 1 ?
                            ViewQueryResult.BuildExtendedRepObjectInfos(queryResult) :
                            ViewQueryResult.BuildRepObjectInfos(queryResult);

                        // Only a single-repository result sets a spec. Zero or several
                        // repositories leave it null, so callers of Get must handle null.
                        mRepSpec = queryResult.RepInfos.Length == 1 ?
                            queryResult.RepInfos[0].GetRepSpec() : null;

                        table.FillEntriesAndSelectRows(
                            items,
                            shelvesToSelect,
                            getFilterText.Get());
                    }
                    finally
                    {
                        // This runs on success, on the early return and on exceptions alike, so
                        // the next FillTable call is never blocked.
                        progressControls.HideProgress();
                        mbIsUpdating = false;
                    }
                });
        }

        RepositorySpec IGetRepositorySpec.Get()
        {
            return mRepSpec;
        }

        public interface IGetFilterText
        {
            string Get();
        }

        RepositorySpec mRepSpec;
        bool mbIsUpdating = false;
    }
}
