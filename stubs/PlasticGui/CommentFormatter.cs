// Stand-in for PlasticGui's comment formatting: a comment on one line, for rows of lists.
using System;

namespace PlasticGui
{
    public static class CommentFormatter
    {
        public static string GetFormattedComment(string comment)
        {
            if (string.IsNullOrEmpty(comment))
                return comment;

            return string.Join(" ", comment.Split(
                new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)).Trim();
        }
    }
}
