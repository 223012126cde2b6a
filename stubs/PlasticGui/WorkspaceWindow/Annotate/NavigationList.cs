// Stand-in for PlasticGui's navigation list: the items visited in order, with a current position to go back and
// forward from; a new item drops those ahead of the current one.
using System.Collections.Generic;

namespace PlasticGui.WorkspaceWindow.Annotate
{
    public class NavigationList<T> where T : class
    {
        public void Add(T item)
        {
            mItems.RemoveRange(mCurrent + 1, mItems.Count - mCurrent - 1);
            mItems.Add(item);
            mCurrent = mItems.Count - 1;
        }

        public bool CanNavigateBack()
        {
            return mCurrent > 0;
        }

        public bool CanNavigateForward()
        {
            return mCurrent < mItems.Count - 1;
        }

        public T Back()
        {
            if (!CanNavigateBack())
                return null;

            mCurrent--;
            return mItems[mCurrent];
        }

        public T Forward()
        {
            if (!CanNavigateForward())
                return null;

            mCurrent++;
            return mItems[mCurrent];
        }

        int mCurrent = -1;
        readonly List<T> mItems = new List<T>();
    }
}
