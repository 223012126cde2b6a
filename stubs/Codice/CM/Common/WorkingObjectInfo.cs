// Stand-in for the Codice model: what a workspace works on (its branch).
namespace Codice.CM.Common
{
    public class WorkingObjectInfo
    {
        public BranchInfo BranchInfo { get; }

        public WorkingObjectInfo(BranchInfo branchInfo)
        {
            BranchInfo = branchInfo;
        }
    }
}
