using System;

using XDiffGui.Semantic;

namespace SemanticMergeAvalonia.Scroll
{
    public static class ProportionalLineCalculator
    {
        public static int CalculateProportionalLine(
            DeclarationRange srcRange,
            DeclarationRange targetRange,
            int srcLine)
        {
            double targetToSrcRatio = 1;

            // A source range with zero height keeps the ratio at 1, which avoids dividing by zero.
            if (srcRange.StartLine != srcRange.EndLine)
            {
                double targetHeight = targetRange.EndLine - targetRange.StartLine;
                double srcHeight = srcRange.EndLine - srcRange.StartLine;
                targetToSrcRatio = targetHeight / srcHeight;
            }

            return (int)Math.Round(targetRange.StartLine + (srcLine - srcRange.StartLine) * targetToSrcRatio);
        }
    }
}
