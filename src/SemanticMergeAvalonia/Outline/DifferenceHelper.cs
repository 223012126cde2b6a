/*
 * Chooses the image name for a difference's initials icon, either from a DiffIconType or from a
 * Difference. The Difference overload separates plain moves from renames by checking the
 * moved-type flags. Both overloads return None for values they do not map.
 */
using AppUiFramework;
using Codice.CM.SemanticMerge;
using XDiffGui.Semantic;
using DifferenceType = Codice.CM.SemanticMerge.DifferenceType;

namespace SemanticMergeAvalonia.Outline
{
    internal class DifferenceHelper
    {
        internal static PlasticImages.Name GetDiffInitialsImage(DiffIconType type)
        {
            switch (type)
            {
                case DiffIconType.Added:
                    return PlasticImages.Name.Difference_Added;

                case DiffIconType.Deleted:
                    return PlasticImages.Name.Difference_Deleted;

                case DiffIconType.Empty:
                    return PlasticImages.Name.Difference_Empty;

                case DiffIconType.Moved:
                    return PlasticImages.Name.Difference_Moved;

                case DiffIconType.Renamed:
                    return PlasticImages.Name.Difference_Renamed;
            }

            return PlasticImages.Name.None;
        }

        /// <summary>
        /// Worked case: a MOVED difference whose moved type includes RENAMED gets the renamed
        /// image, and any other move gets the moved image. CHANGED has no initials and uses the
        /// empty image.
        /// </summary>
        internal static PlasticImages.Name GetDiffInitialsImage(Difference diff)
        {
            switch(diff.Type)
            {
                case DifferenceType.ADDED:
                    return PlasticImages.Name.Difference_Added;

                case DifferenceType.DELETED:
                    return PlasticImages.Name.Difference_Deleted;

                case DifferenceType.MOVED:
                    if (IsRenamed(diff))
                        return PlasticImages.Name.Difference_Renamed;

                    return PlasticImages.Name.Difference_Moved;

                case DifferenceType.CHANGED:
                    return PlasticImages.Name.Difference_Empty;
            }

            return PlasticImages.Name.None;
        }

        /// <summary>
        /// Only a DiffMoved carries moved-type flags, so every other difference counts as not
        /// renamed.
        /// </summary>
        static bool IsRenamed(Difference diff)
        {
            DiffMoved diffMoved = diff as DiffMoved;

            if (diffMoved == null)
                return false;

            return MovedTypesOperator.ContainsAny(
                diffMoved.MovedType, MovedType.RENAMED);
        }
    }
}
