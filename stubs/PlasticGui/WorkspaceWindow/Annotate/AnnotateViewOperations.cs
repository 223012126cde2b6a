// Stand-in for PlasticGui's annotate view logic: a revision's text with each line's changeset, author and branch
// (the annotate loader over the store), the metadata column built from the chosen fields, its options in
// guiclient.conf, and the back and forward navigation over the annotated revisions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

using Codice.Client.Commands;
using Codice.Client.Common.Threading;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui.Diff.Annotate;

namespace PlasticGui.WorkspaceWindow.Annotate
{
    public static class AnnotateViewOperations
    {
        public interface IAnnotateView
        {
            AnnotateViewParams GetViewParams();
            void Refresh(AnnotateViewParams viewParams, bool bAddRevToHistory);
            void UpdateTitle(string title);
            void UpdateNavigationButtons();
            void Fill(AnnotateViewData data);
            void FillMetadata(AnnotateMetadata metadata);
            int GetCurrentLine();
            int GetCurrentColumn();
        }

        public static void Refresh(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string cmPath,
            string localPath,
            string comparisonMethod,
            string encoding,
            AnnotateMetadataOptions options,
            IProgressControls progressControls,
            IAnnotateView view,
            NavigationList<RevisionInfo> navigationHistory,
            bool bAddRevToHistory)
        {
            if (bAddRevToHistory)
                navigationHistory.Add(revInfo);

            view.UpdateNavigationButtons();
            view.UpdateTitle(string.Format("{0}#cs:{1}", cmPath, revInfo.Changeset));

            AnnotateViewData data = null;
            progressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.LoadingData));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate { data = BuildData(wkInfo, repSpec, revInfo, localPath, options); },
                delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        progressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    view.Fill(data);
                });
        }

        public static void NavigateBack(
            IAnnotateView view, AnnotateViewParams viewParams, NavigationList<RevisionInfo> navigationHistory)
        {
            Navigate(view, viewParams, navigationHistory.Back());
        }

        public static void NavigateForward(
            IAnnotateView view, AnnotateViewParams viewParams, NavigationList<RevisionInfo> navigationHistory)
        {
            Navigate(view, viewParams, navigationHistory.Forward());
        }

        static void Navigate(IAnnotateView view, AnnotateViewParams viewParams, RevisionInfo revInfo)
        {
            if (revInfo == null)
                return;

            view.Refresh(new AnnotateViewParams(
                viewParams.RepSpec, revInfo, viewParams.CmPath, viewParams.LocalPath), false);
        }

        static AnnotateViewData BuildData(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string localPath,
            AnnotateMetadataOptions options)
        {
            AnnotateController<AnnotatedLine> controller =
                new AnnotateController<AnnotatedLine>(new AnnotatedLinesLoader());

            List<AnnotatedLine> lines = controller.CalculateAnnotations(new AnnotateSpec
            {
                WkInfo = wkInfo,
                Mount = repSpec,
                RevInfo = revInfo,
                LocalPath = localPath
            });

            AnnotateViewData result = new AnnotateViewData();
            result.AnnotatedLines = lines;
            result.Content = Encoding.UTF8.GetString(
                Store.Open().GetRevisionContent(repSpec, revInfo.Id));
            result.Metadata = Metadata.Build(lines, options);
            return result;
        }

        public static class Metadata
        {
            public static void Refresh(
                List<AnnotatedLine> annotatedLines, AnnotateMetadataOptions options, IAnnotateView view)
            {
                if (annotatedLines == null)
                    return;

                view.FillMetadata(Build(annotatedLines, options));
            }

            internal static AnnotateMetadata Build(List<AnnotatedLine> lines, AnnotateMetadataOptions options)
            {
                List<string> texts = lines.Select(line => GetLineText(line, options)).ToList();

                AnnotateMetadata result = new AnnotateMetadata();
                result.Content = string.Join("\n", texts);
                result.LongestLineContent = texts.OrderByDescending(text => text.Length).FirstOrDefault() ?? string.Empty;
                result.Regions = BuildRegions(lines);
                return result;
            }

            static string GetLineText(AnnotatedLine line, AnnotateMetadataOptions options)
            {
                HistoryRevision rev = line.AnnotateInfo.Rev;
                List<string> fields = new List<string>();

                AddIf(fields, options, AnnotateFields.ChangesetNumber, () => rev.ChangeSet.ToString());
                AddIf(fields, options, AnnotateFields.Author, () => line.Author);
                AddIf(fields, options, AnnotateFields.Branch, () => GetBranch(line.Branch, options));
                AddIf(fields, options, AnnotateFields.Date, () => rev.LocalTimeStamp.ToString("d"));
                AddIf(fields, options, AnnotateFields.ChangedInMerge, () => line.ChangedInMerge ? "M" : string.Empty);
                AddIf(fields, options, AnnotateFields.Comment, () => rev.Comment);

                return string.Join("  ", fields);
            }

            static void AddIf(
                List<string> fields, AnnotateMetadataOptions options, AnnotateFields field, Func<string> getText)
            {
                if ((options.Fields & field) == field)
                    fields.Add(getText() ?? string.Empty);
            }

            static string GetBranch(string branch, AnnotateMetadataOptions options)
            {
                if (options.BranchNameMode == AnnotateBranchNameMode.Full || string.IsNullOrEmpty(branch))
                    return branch;

                return branch.Substring(branch.LastIndexOf('/') + 1);
            }

            static List<ColorTextRegion> BuildRegions(List<AnnotatedLine> lines)
            {
                List<long> changesets = lines.Select(line => line.AnnotateInfo.Rev.ChangeSet)
                    .Distinct().OrderBy(cset => cset).ToList();
                List<ColorTextRegion> result = new List<ColorTextRegion>();

                for (int i = 0; i < lines.Count; i++)
                {
                    int shade = 255 - 40 * changesets.IndexOf(lines[i].AnnotateInfo.Rev.ChangeSet) / Math.Max(1, changesets.Count - 1);
                    result.Add(new ColorTextRegion(i, i, new ArgbColor(60, (byte)shade, (byte)shade, 255)));
                }

                return result;
            }

            public static class Options
            {
                public static AnnotateMetadataOptions Load()
                {
                    JsonNode saved = PlasticGuiConfig.ReadSection(SECTION);

                    AnnotateMetadataOptions result = new AnnotateMetadataOptions();
                    result.Fields = saved == null ? DEFAULT_FIELDS : (AnnotateFields)(int)saved["Fields"];
                    result.BranchNameMode = saved == null ?
                        AnnotateBranchNameMode.Short : (AnnotateBranchNameMode)(int)saved["BranchNameMode"];
                    return result;
                }

                public static void Save(AnnotateMetadataOptions options)
                {
                    JsonObject section = new JsonObject();
                    section["Fields"] = (int)options.Fields;
                    section["BranchNameMode"] = (int)options.BranchNameMode;
                    PlasticGuiConfig.WriteSection(SECTION, section);
                }

                const string SECTION = "AnnotateMetadataOptions";
                const AnnotateFields DEFAULT_FIELDS =
                    AnnotateFields.ChangesetNumber | AnnotateFields.Author | AnnotateFields.Branch;
            }
        }
    }
}
