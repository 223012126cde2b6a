// Stand-in for the Codice model of code reviews: a review's title, status, feedback counts and reviewers.
using System;
using System.Collections.Generic;

namespace Codice.CM.Common
{
    public class ReviewInfo : RepObjectInfo
    {
        public string Title { get; set; }
        public int StatusId { get; set; }
        public int UserCommentsCount { get; set; }
        public int UnansweredQuestionsCount { get; set; }
        public int UnresolvedChangesCount { get; set; }
        public DateTime UtcModifiedTimeStamp { get; set; }
        public DateTime LocalModifiedTimeStamp { get { return UtcModifiedTimeStamp.ToLocalTime(); } }
        public List<ReviewerInfo> Reviewers { get; set; }
    }

    public class ReviewerInfo
    {
        public string Reviewer { get; set; }
    }
}
