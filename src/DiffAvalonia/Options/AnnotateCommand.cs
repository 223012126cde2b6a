/*
 * Drives the annotations shown for the selected diff entry. LaunchAnnotations builds an
 * AnnotateSpec from the review data and drops any cached content annotation for a local path. When
 * a merged-annotate menu exists, it then asks the diff annotation controller for that spec's
 * status and starts a background calculation if none exists yet. Results come back through
 * SetDiffAnnotateData or SetDiffAnnotateError, which re-read the current selection and drop the
 * result if its mount or revision id no longer matches the spec. With no diff annotate loader, the
 * merged path is skipped.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Client.Gui;
using Codice.Client.Common.Threading;
using PlasticGui;
using PlasticGui.Diff.Annotate;
using PlasticGui.WorkspaceWindow.Diff;

using log4net;

namespace DiffAvalonia.Options
{
  public class AnnotateCommand
    {
      public AnnotateCommand(
          ISelectedDiffViewEntryProvider selection,
          MergedAnnotateMenu mergedAnnotateMenu,
          IAnnotateLoader<Codice.Client.Commands.AnnotatedLine> contentAnnotateLoader,
          IDiffAnnotateLoader<DiffAnnotation> diffAnnotateLoader)
      {
        mSelection = selection;
        mMergedAnnotateMenu = mergedAnnotateMenu;

        mContentAnnotateController = new AnnotateController<Codice.Client.Commands.AnnotatedLine>(
            contentAnnotateLoader);

        // A null diff loader leaves mDiffAnnotateController null, which UpdateMergedAnnotations
        // checks before doing any merged work.
        if (diffAnnotateLoader == null)
          return;

        mDiffAnnotateController = new AnnotateController<DiffAnnotation>(
          diffAnnotateLoader);
      }

      internal void LaunchAnnotations(WorkspaceInfo wkInfo, CodeReviewData data, string localPath)
      {
        if (data == null)
          return;

        AnnotateSpec annotateSpec = GetAnnotateSpec(wkInfo, data, localPath);

        RemoveCalculatedAnnotateIfNeeded(annotateSpec);

        // Past this check the menu is non-null, which UpdateMergedAnnotations relies on when it
        // hides the menu without checking it.
        if (mMergedAnnotateMenu == null)
          return;

        UpdateMergedAnnotations(annotateSpec, data);
      }

      void SetDiffAnnotateData(AnnotateSpec annotateSpec, List<DiffAnnotation> data)
      {
        if (mMergedAnnotateMenu == null)
          return;

        // This runs only with a menu present, so GetSelectedCodeReviewData always returns the
        // entry's Right side here.
        CodeReviewData codeReviewData = GetSelectedCodeReviewData();

        // The focus changed before the calculation finished
        // Or the user clicked on "close" menu item
        if (!Match(codeReviewData, annotateSpec))
          return;

        if (!codeReviewData.IsMergeType)
          return;

        mMergedAnnotateMenu.SetData(data);
      }

      void SetDiffAnnotateError(AnnotateSpec annotateSpec, Exception ex)
      {
        if (mMergedAnnotateMenu == null)
          return;

        CodeReviewData codeReviewData = GetSelectedCodeReviewData();

        // The focus changed before the calculation finished
        // Or the user clicked on "close" menu item
        if (!Match(codeReviewData, annotateSpec))
          return;

        if (!codeReviewData.IsMergeType)
          return;

        // On failure the menu is hidden rather than left showing stale data, and only the message
        // is logged.
        mMergedAnnotateMenu.Hide();

        mLog.Error(ex.Message);
      }

      void RemoveCalculatedAnnotateIfNeeded(AnnotateSpec annotateSpec)
      {
        if (annotateSpec == null)
          return;

        // GetAnnotateSpec sets LocalPath only for entries with local data, so cached content
        // annotations are removed only for those entries.
        if (string.IsNullOrEmpty(annotateSpec.LocalPath))
          return;

        mContentAnnotateController.TryRemoveCalculatedAnnotate(annotateSpec);
      }

      void UpdateMergedAnnotations(AnnotateSpec annotateSpec, CodeReviewData data)
      {
        if (mDiffAnnotateController == null)
          return;

        // Non-merge entries and entries without a revision (null spec) hide the menu and stop
        // here; this null check also keeps Match from ever receiving a null spec.
        if (!data.IsMergeType || annotateSpec == null)
        {
          mMergedAnnotateMenu.Hide();
          return;
        }

        AnnotateStatus status = mDiffAnnotateController.GetAnnotateStatus(annotateSpec);

        // Statuses other than these three fall through and leave the menu unchanged.
        switch (status)
        {
          case AnnotateStatus.NotCalculated:
            mMergedAnnotateMenu.Hide();
            AsyncCalculateMergedAnnotations(annotateSpec);
            break;
          case AnnotateStatus.Calculating:
            mMergedAnnotateMenu.Hide();
            break;
          case AnnotateStatus.Finished:
            SetDiffAnnotateData(
                annotateSpec,
                mDiffAnnotateController.GetAnnotations(annotateSpec));
            break;
        }
      }

      void AsyncCalculateMergedAnnotations(AnnotateSpec annotateSpec)
      {
        // Passes null data for the current spec before the calculation starts, while the menu has
        // just been hidden.
        SetDiffAnnotateData(annotateSpec, null);

        IThreadWaiter waiter = ThreadWaiter.GetWaiter();

        List<DiffAnnotation> data = null;

        // The first delegate computes the annotations in the background. The second checks
        // waiter.Exception and then routes the outcome to the error or data handler, each of which
        // re-checks the selection.
        waiter.Execute(
            delegate
            {
              data = mDiffAnnotateController.CalculateAnnotations(annotateSpec);
            },
            delegate
            {
              if (waiter.Exception != null)
              {
                SetDiffAnnotateError(annotateSpec, BuildException(waiter.Exception));
                return;
              }

              SetDiffAnnotateData(annotateSpec, data);
            });
      }

      /// <summary>
      /// Returns false for null data, a missing mount, a different mount, or a null revision;
      /// otherwise it compares revision ids only.
      /// </summary>
      bool Match(CodeReviewData codeReviewData, AnnotateSpec annotateSpec)
      {
        if (codeReviewData == null)
          return false;

        if (codeReviewData.Mount == null)
          return false;

        if (!codeReviewData.Mount.Equals(annotateSpec.Mount))
          return false;

        if (codeReviewData.Revision == null)
          return false;

        return codeReviewData.Revision.Id == annotateSpec.RevInfo.Id;
      }

      /// <summary>
      /// Returns null when there is no data or revision, and callers treat a null spec as "nothing
      /// to annotate".
      /// </summary>
      AnnotateSpec GetAnnotateSpec(WorkspaceInfo wkInfo, CodeReviewData codeReviewData, string localPath)
      {
        if (codeReviewData == null || codeReviewData.Revision == null)
          return null;

        AnnotateSpec result = new AnnotateSpec();
        result.WkInfo = wkInfo;
        result.Mount = codeReviewData.Mount;
        result.RevInfo = codeReviewData.Revision;
        result.LocalPath = codeReviewData.bLocalData ? localPath : null;
        return result;
      }

      /// <summary>
      /// The menu decides which side is used: the Left side when no merged menu exists, and the
      /// Right side otherwise.
      /// </summary>
      CodeReviewData GetSelectedCodeReviewData()
      {
        DiffViewEntry entry = mSelection.GetSelectedDiffViewEntry();

        if (mMergedAnnotateMenu == null)
          return entry.Left;

        return entry.Right;
      }

      Exception BuildException(Exception ex)
      {
        // Wraps the message in localized panel text and keeps the original as the inner exception.
        return new Exception(PlasticLocalization.GetString(
            PlasticLocalization.Name.DiffMergedAnnotationsPanelContent, ex.Message), ex);
      }

      MergedAnnotateMenu mMergedAnnotateMenu;

      readonly ISelectedDiffViewEntryProvider mSelection;
      readonly AnnotateController<Codice.Client.Commands.AnnotatedLine> mContentAnnotateController;
      readonly AnnotateController<DiffAnnotation> mDiffAnnotateController;
      static readonly ILog mLog = LogManager.GetLogger("DiffView");
    }
}
