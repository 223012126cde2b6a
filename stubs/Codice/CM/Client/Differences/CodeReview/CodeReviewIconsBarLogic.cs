// Stand-in for the Codice code review logic: what the bar of review comments beside a text shows, one icon per
// commented line, a new comment icon on the line under the pointer, and which lines are highlighted or selected.
using System.Collections.Generic;

namespace Codice.CM.Client.Differences.CodeReview
{
    public class CodeReviewIconsBarLogic
    {
        public interface ICodeReviewIconsBar
        {
            CommentDraw.Rect GetCommentDrawRectangleForLine(int line);
            int GetLineAt(double x, double y);
            bool IsCollapsedLine(int line);
            void ClearSelectedLinesOnTextBox();
            void ClearHighlightedLinesOnTextBox();
            void SelectLinesOnTextBox(int iniLine, int endLine);
            void HighlighLinesOnTextBox(int iniLine, int endLine);
            void Invalidate();
        }

        public CodeReviewIconsBarLogic(ICodeReviewIconsBar bar, ICodeReviewIconsBarListener listener)
        {
            mBar = bar;
            mListener = listener;
        }

        public List<CommentDraw> GetCommentDraws()
        {
            return mCommentDraws;
        }

        public CommentDraw GetNewCommentDraw()
        {
            return mNewCommentDraw;
        }

        public void UpdateDraws()
        {
            Dictionary<int, List<ReviewComment>> commentsByLine = new Dictionary<int, List<ReviewComment>>();

            foreach (ReviewComment comment in mListener.GetComments())
            {
                if (!commentsByLine.ContainsKey(comment.Line))
                    commentsByLine[comment.Line] = new List<ReviewComment>();

                commentsByLine[comment.Line].Add(comment);
            }

            mCommentDraws.Clear();

            foreach (KeyValuePair<int, List<ReviewComment>> line in commentsByLine)
            {
                if (mBar.IsCollapsedLine(line.Key))
                    continue;

                mCommentDraws.Add(new CommentDraw(
                    line.Key, line.Value.Count.ToString(), line.Value[0].Type,
                    mBar.GetCommentDrawRectangleForLine(line.Key)) { IsClicked = line.Key == mClickedLine });
            }
        }

        public void OnMouseMovedOverTextBox(int line)
        {
            mHoveredLine = line;
            mBar.HighlighLinesOnTextBox(line, line);
            UpdateNewCommentDraw();
        }

        public void OnMouseLeaveTextBox()
        {
            if (mbIsMouseOverBar)
                return;

            mHoveredLine = -1;
            mBar.ClearHighlightedLinesOnTextBox();
            UpdateNewCommentDraw();
        }

        public void OnMouseEnter()
        {
            mbIsMouseOverBar = true;
        }

        public void OnMouseLeave()
        {
            mbIsMouseOverBar = false;
            OnMouseLeaveTextBox();
        }

        public void OnMouseMove(double x, double y)
        {
            foreach (CommentDraw draw in mCommentDraws)
                draw.IsHovered = draw.Bounds.Contains(x, y);

            int line = mBar.GetLineAt(x, y);

            if (line != -1)
                OnMouseMovedOverTextBox(line);

            mBar.Invalidate();
        }

        public void OnMouseDown(double x, double y)
        {
            mbIsMouseDown = true;

            foreach (CommentDraw draw in mCommentDraws)
            {
                if (!draw.Bounds.Contains(x, y))
                    continue;

                ClickLine(draw.Line);
                mListener.OnCommentsClicked(draw.Line);
                return;
            }

            if (mNewCommentDraw != null && mNewCommentDraw.Bounds.Contains(x, y))
            {
                ClickLine(mNewCommentDraw.Line);
                mListener.OnNewCommentClicked(mNewCommentDraw.Line);
            }
        }

        public void OnMouseUp()
        {
            mbIsMouseDown = false;
        }

        void ClickLine(int line)
        {
            mClickedLine = line;

            foreach (CommentDraw draw in mCommentDraws)
                draw.IsClicked = draw.Line == line;

            mBar.ClearSelectedLinesOnTextBox();
            mBar.SelectLinesOnTextBox(line, line);
            mBar.Invalidate();
        }

        void UpdateNewCommentDraw()
        {
            bool bHasComment = mCommentDraws.Exists(draw => draw.Line == mHoveredLine);

            mNewCommentDraw = mHoveredLine == -1 || bHasComment ? null : new CommentDraw(
                mHoveredLine, "+", CodeReviewIconType.Comment, mBar.GetCommentDrawRectangleForLine(mHoveredLine))
            {
                IsHovered = mbIsMouseOverBar,
                IsClicked = mbIsMouseDown && mClickedLine == mHoveredLine
            };

            mBar.Invalidate();
        }

        CommentDraw mNewCommentDraw;
        int mHoveredLine = -1;
        int mClickedLine = -1;
        bool mbIsMouseOverBar;
        bool mbIsMouseDown;

        readonly List<CommentDraw> mCommentDraws = new List<CommentDraw>();
        readonly ICodeReviewIconsBar mBar;
        readonly ICodeReviewIconsBarListener mListener;
    }
}
