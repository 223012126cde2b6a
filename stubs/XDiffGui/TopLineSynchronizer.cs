// Stand-in for the XDiffGui library: the line (from 1) a text shows on top when aligned views scroll to a virtual
// line, the first real line at or after it, or the text's last line past its end; 0 when the text has no lines.
using System.Collections.Generic;

namespace XDiffGui
{
    public static class TopLineSynchronizer
    {
        public static int GetPhysicalTopLine(List<int> mapping, int virtualLine, bool bForceNavigate)
        {
            for (int i = System.Math.Max(virtualLine, 0); i < mapping.Count; i++)
            {
                if (mapping[i] >= 0)
                    return mapping[i] + 1;
            }

            for (int i = mapping.Count - 1; i >= 0; i--)
            {
                if (mapping[i] >= 0)
                    return mapping[i] + 1;
            }

            return 0;
        }
    }
}
