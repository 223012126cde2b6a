// Stand-in for PlasticGui's annotate logic: loads the annotations of a revision once, keeps them while they are
// calculated and after, and forgets those of local files that may change.
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.CM.Common;

namespace PlasticGui.Diff.Annotate
{
    public enum AnnotateStatus
    {
        NotCalculated,
        Calculating,
        Finished
    }

    public class AnnotateSpec
    {
        public WorkspaceInfo WkInfo { get; set; }
        public RepositorySpec Mount { get; set; }
        public RevisionInfo RevInfo { get; set; }
        public string LocalPath { get; set; }

        internal string Key
        {
            get { return string.Format("{0}#{1}#{2}", Mount, RevInfo?.Id, LocalPath); }
        }
    }

    public interface IAnnotateLoader<T>
    {
        List<T> Load(AnnotateSpec spec);
    }

    public interface IDiffAnnotateLoader<T> : IAnnotateLoader<T>
    {
        void FillXlinksTargets(List<ClientDiff> diffs);
    }

    public class AnnotateController<T>
    {
        public AnnotateController(IAnnotateLoader<T> loader)
        {
            mLoader = loader;
        }

        public AnnotateStatus GetAnnotateStatus(AnnotateSpec spec)
        {
            lock (mAnnotations)
            {
                if (!mAnnotations.TryGetValue(spec.Key, out List<T> annotations))
                    return AnnotateStatus.NotCalculated;

                return annotations == null ? AnnotateStatus.Calculating : AnnotateStatus.Finished;
            }
        }

        public List<T> GetAnnotations(AnnotateSpec spec)
        {
            lock (mAnnotations)
                return mAnnotations.TryGetValue(spec.Key, out List<T> annotations) ? annotations : null;
        }

        public List<T> CalculateAnnotations(AnnotateSpec spec)
        {
            lock (mAnnotations)
                mAnnotations[spec.Key] = null;

            List<T> result = mLoader.Load(spec);

            lock (mAnnotations)
                mAnnotations[spec.Key] = result;

            return result;
        }

        public void TryRemoveCalculatedAnnotate(AnnotateSpec spec)
        {
            lock (mAnnotations)
                mAnnotations.Remove(spec.Key);
        }

        readonly IAnnotateLoader<T> mLoader;
        readonly Dictionary<string, List<T>> mAnnotations = new Dictionary<string, List<T>>();
    }
}
