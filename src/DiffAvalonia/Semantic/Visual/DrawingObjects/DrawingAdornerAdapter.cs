/*
 * Attaches difference adorners to drawing nodes and pairs them across trees. Each adapter reads a
 * map from declaration id to adorners and a map from declaration id to DrawingLink. The base-tree
 * adapter works on both the source and destination maps and fills a node's left and right sides,
 * while the source and destination adapters fill one side each. The link maps are shared between
 * adapters, so whichever tree is adorned first creates the link for a declaration and the other
 * tree finds it by the same id. The base tree sets a link's SrcAdorner end, and the source or
 * destination tree sets its DstAdorner end.
 */
using System;
using System.Collections.Generic;

using Codice.CM.SemanticMerge;

namespace DiffAvalonia.Semantic.Visual.DrawingObjects
{
    internal abstract class DrawingAdornerAdapter
    {
        internal abstract void Adorne(DrawingTree result);

        protected DrawingAdornerAdapter()
        {
        }

        /// <summary>
        /// A declaration is unchanged when its id has no entry in the current adorner map.
        /// </summary>
        internal virtual bool IsUnchanged(long declarationId)
        {
            return GetDrawingAdorners(declarationId) == null;
        }

        /// <summary>
        /// result.Tag must already hold the node's Codice.Tree.Declaration, because the id read
        /// from it keys both the adorner lookup and the link lookup.
        /// </summary>
        protected void Adorne(DrawingTree result, List<DrawingAdorner> adornerList)
        {
            List<DrawingAdorner> drawDiffs = GetDrawingAdorners(((Codice.Tree.Declaration)result.Tag).Id);

            if (drawDiffs == null)
                return;

            adornerList.AddRange(drawDiffs);

            // Only change, move and rename markers get a link. A declaration that was only added
            // or deleted is adorned without one.
            if (!NeedsDrawingLink(drawDiffs))
                return;

            DrawingLink link;
            // A link already registered for this id means the other tree was adorned first, so
            // only this tree's end is filled in.
            if (mDrawingLinks.TryGetValue(((Codice.Tree.Declaration)result.Tag).Id, out link))
            {
                SetDrawingAdorner(link, result);
                return;
            }

            link = new DrawingLink();
            SetDrawingAdorner(link, result);
            mDrawingLinks.Add(((Codice.Tree.Declaration)result.Tag).Id, link);
        }

        protected virtual List<DrawingAdorner> GetDrawingAdorners(long declarationId)
        {
            List<DrawingAdorner> drawAdorners;
            if (mDrawingAdorners.TryGetValue(declarationId, out drawAdorners))
                return drawAdorners;

            return null;
        }

        /// <summary>
        /// Chooses which of the adorners just added becomes this tree's end of the link, and
        /// records the node as its Parent.
        /// </summary>
        protected abstract void SetDrawingAdorner(DrawingLink link, DrawingTree result);

        bool NeedsDrawingLink(List<DrawingAdorner> adorners)
        {
            foreach (DrawingAdorner adorner in adorners)
            {
                if (adorner.Caption == DifferenceDrawingAdorner.Captions.CHANGE)
                    return true;

                if (adorner.Caption == DifferenceDrawingAdorner.Captions.MOVE)
                    return true;

                if (adorner.Caption == DifferenceDrawingAdorner.Captions.RENAME)
                    return true;
            }

            return false;
        }


        protected Dictionary<long, List<DrawingAdorner>> mDrawingAdorners;
        protected Dictionary<long, DrawingLink> mDrawingLinks;
        /// <summary>
        /// Set to true only by the base-tree adapter.
        /// </summary>
        protected bool mbIsOriginTree;
    }

    internal class BaseDrawingAdornerAdapter : DrawingAdornerAdapter
    {
        internal BaseDrawingAdornerAdapter(
            Dictionary<long, List<DrawingAdorner>> srcDrawingDiffs,
            Dictionary<long, List<DrawingAdorner>> dstDrawingDiffs,
            Dictionary<long, DrawingLink> srcDrawingLinks,
            Dictionary<long, DrawingLink> dstDrawingLinks)
        {
            mSrcDrawingAdorners = srcDrawingDiffs;
            mSrcDrawingLinks = srcDrawingLinks;
            mDstDrawingAdorners = dstDrawingDiffs;
            mDstDrawingLinks = dstDrawingLinks;
            mbIsOriginTree = true;
        }

        /// <summary>
        /// The shared map fields are switched before each call, because SetDrawingAdorner reads
        /// mbIsSrc and the lookups read mDrawingAdorners and mDrawingLinks. Source markers go on
        /// the left and destination markers on the right.
        /// </summary>
        internal override void Adorne(DrawingTree result)
        {
            mDrawingAdorners = mSrcDrawingAdorners;
            mDrawingLinks = mSrcDrawingLinks;
            mbIsSrc = true;
            Adorne(result, result.LeftAdorners);

            mDrawingAdorners = mDstDrawingAdorners;
            mDrawingLinks = mDstDrawingLinks;
            mbIsSrc = false;
            Adorne(result, result.RightAdorners);
        }

        /// <summary>
        /// The base-tree end is always SrcAdorner, and it is the last adorner appended for the
        /// declaration. On the left, the list is reversed in place so that adorner moves to index
        /// 0: left [M, R] becomes [R, M] and R is linked. On the right, [M, R] stays as it is and R
        /// is linked.
        /// </summary>
        protected override void SetDrawingAdorner(DrawingLink link, DrawingTree result)
        {
            if (mbIsSrc)
            {
                result.LeftAdorners.Reverse();
                result.LeftAdorners[0].Parent = result;
                link.SrcAdorner = result.LeftAdorners[0];
            }
            else
            {
                result.RightAdorners[result.RightAdorners.Count - 1].Parent = result;
                link.SrcAdorner = result.RightAdorners[result.RightAdorners.Count - 1];
            }
        }

        /// <summary>
        /// Returns true only when the id has no adorners in either map. Afterwards mDrawingAdorners
        /// is left on the destination map, which Adorne overwrites before using it.
        /// </summary>
        internal override bool IsUnchanged(long declarationId)
        {
            mDrawingAdorners = mSrcDrawingAdorners;
            if (!base.IsUnchanged(declarationId))
                return false;

            mDrawingAdorners = mDstDrawingAdorners;
            return base.IsUnchanged(declarationId);
        }

        /// <summary>
        /// Returns fresh copies, so the base tree never holds the same adorner objects as a side
        /// tree; each copy keeps its own rectangle and parent. An empty list counts as no
        /// difference.
        /// </summary>
        protected override List<DrawingAdorner> GetDrawingAdorners(long declarationId)
        {
            List<DrawingAdorner> drawAdorners = base.GetDrawingAdorners(declarationId);

            if (drawAdorners == null || drawAdorners.Count == 0)
                return null;

            List<DrawingAdorner> clonedAdorners = new List<DrawingAdorner>();

            foreach (DrawingAdorner adorner in drawAdorners)
            {
                clonedAdorners.Add(DifferenceDrawingAdorner.Clone(adorner));
            }

            return clonedAdorners;
        }


        Dictionary<long, List<DrawingAdorner>> mSrcDrawingAdorners;
        Dictionary<long, DrawingLink> mSrcDrawingLinks;

        Dictionary<long, List<DrawingAdorner>> mDstDrawingAdorners;
        Dictionary<long, DrawingLink> mDstDrawingLinks;

        bool mbIsSrc;
    }

    internal class SrcDrawingAdornerAdapter : DrawingAdornerAdapter
    {
        internal SrcDrawingAdornerAdapter(
            Dictionary<long, List<DrawingAdorner>> srcDrawingDiffs,
            Dictionary<long, DrawingLink> srcDrawingLinks)
        {
            mDrawingAdorners = srcDrawingDiffs;
            mDrawingLinks = srcDrawingLinks;
            mbIsOriginTree = false;
        }

        internal override void Adorne(DrawingTree result)
        {
            // In the source tree, every marker sits on the node's right side.
            Adorne(result, result.RightAdorners);
        }

        protected override void SetDrawingAdorner(DrawingLink link, DrawingTree result)
        {
            // Links the last adorner appended for the declaration as the DstAdorner end.
            result.RightAdorners[result.RightAdorners.Count - 1].Parent = result;
            link.DstAdorner = result.RightAdorners[result.RightAdorners.Count - 1];
        }
    }

    internal class DstDrawingAdornerAdapter : DrawingAdornerAdapter
    {
        internal DstDrawingAdornerAdapter(
            Dictionary<long, List<DrawingAdorner>> dstDrawingDiffs,
            Dictionary<long, DrawingLink> dstDrawingLinks)
        {
            mDrawingAdorners = dstDrawingDiffs;
            mDrawingLinks = dstDrawingLinks;
            mbIsOriginTree = false;
        }

        internal override void Adorne(DrawingTree result)
        {
            Adorne(result, result.LeftAdorners);
        }

        protected override void SetDrawingAdorner(DrawingLink link, DrawingTree result)
        {
            // In the destination tree, markers sit on the left. The list is reversed when a link
            // is set so the linked adorner, the last one appended, comes first, as in the base
            // tree.
            result.LeftAdorners.Reverse();
            result.LeftAdorners[0].Parent = result;
            link.DstAdorner = result.LeftAdorners[0];
        }
    }
}
