// Stand-in for the Codice code review logic: a review comment icon drawn beside a line (its place, text, kind and
// whether it is hovered or clicked), the kinds of comments, and who gives the comments and hears the clicks.
using System.Collections.Generic;

namespace Codice.CM.Client.Differences.CodeReview
{
    public enum CodeReviewIconType
    {
        Comment,
        Question,
        Change
    }

    public class ReviewComment
    {
        public int Line { get; set; }
        public CodeReviewIconType Type { get; set; }
    }

    public interface ICodeReviewIconsBarListener
    {
        IList<ReviewComment> GetComments();
        void OnCommentsClicked(int line);
        void OnNewCommentClicked(int line);
    }

    public class CommentDraw
    {
        public readonly struct Rect
        {
            public static readonly Rect Empty = new Rect(0, 0, 0, 0);

            public double X { get; }
            public double Y { get; }
            public double Width { get; }
            public double Height { get; }

            public Rect(double x, double y, double width, double height)
            {
                X = x;
                Y = y;
                Width = width;
                Height = height;
            }

            public bool Contains(double x, double y)
            {
                return x >= X && x <= X + Width && y >= Y && y <= Y + Height;
            }
        }

        public int Line { get; }
        public string Text { get; }
        public CodeReviewIconType IconType { get; }
        public Rect Bounds { get; }
        public bool IsHovered { get; set; }
        public bool IsClicked { get; set; }

        public CommentDraw(int line, string text, CodeReviewIconType iconType, Rect bounds)
        {
            Line = line;
            Text = text;
            IconType = iconType;
            Bounds = bounds;
        }
    }
}
