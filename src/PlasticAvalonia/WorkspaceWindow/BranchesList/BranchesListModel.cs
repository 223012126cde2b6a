/*
 * Flattens a classified branch list into one list of rows for a list view, with SectionInfo header
 * rows placed before the branch objects they introduce. The list is rebuilt from scratch on
 * construction and after each filter. The parameterless constructor gives an empty model whose
 * Exception can be set to report a load failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using PlasticGui;
using PlasticGui.WorkspaceWindow.BranchesList;
using PlasticGui.WorkspaceWindow.Items;

namespace PlasticAvalonia.WorkspaceWindow.BranchesList
{
    internal class BranchesListModel
    {
        internal IEnumerable<object> ItemsSource { get { return mInnerList; } }
        internal ClassifiedBranchesList ClassifiedBranchesList { get { return mBranchesList; } }
        /// <summary>
        /// Header rows count too, so a visible section with no branches still makes the model
        /// non-empty.
        /// </summary>
        internal bool IsEmpty { get { return mInnerList.Count == 0; } }
        internal bool HasErrors { get { return Exception != null; } }

        internal Exception Exception { get; set; }

        internal BranchesListModel()
        {
        }

        internal BranchesListModel(
            ClassifiedBranchesList branchesList,
            string secondarySectionName)
        {
            mBranchesList = branchesList;
            mSecondarySectionName = secondarySectionName;

            BuildInnerList();
        }

        internal void ApplyFilter(Filter filter)
        {
            mBranchesList?.ApplyFilter(filter);

            BuildInnerList();
        }

        internal void BuildInnerList()
        {
            // With no classified list the result stays empty. Rows go main, then secondary, then
            // others; for example, main visible, secondary hidden and three other branches give
            // six rows: header, main, header, then the three branches.
            mInnerList.Clear();

            if (mBranchesList == null)
                return;

            if (mBranchesList.IsMainBranchVisible)
            {
                mInnerList.Add(new SectionInfo()
                {
                    SectionName = PlasticLocalization.GetString(
                        PlasticLocalization.Name.ColumnBranchMainBranchLabel)
                });
                mInnerList.Add(mBranchesList.MainBranch);
            }

            // The secondary section is skipped when no section name was given, even if its
            // branches are visible.
            if (mBranchesList.AreSecondaryBranchesVisible && mSecondarySectionName != null)
            {
                mInnerList.Add(new SectionInfo() { SectionName = mSecondarySectionName });
                mInnerList.AddRange(mBranchesList.SecondaryBranches);
            }

            if (mBranchesList.AreOtherBranchesVisible)
            {
                mInnerList.Add(new SectionInfo()
                {
                    SectionName = PlasticLocalization.GetString(
                        PlasticLocalization.Name.ColumnBranchOtherBranchesLabel)
                });

                mInnerList.AddRange(mBranchesList.OtherBranches);
            }
        }

        readonly List<object> mInnerList = new List<object>();

        readonly ClassifiedBranchesList mBranchesList;
        readonly string mSecondarySectionName;
    }
}
