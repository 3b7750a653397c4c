/*
 * Holds the variable names that an issue exposes, each with a leading @ sign. Reads and writes
 * compare against the upper-cased form of these constants, so a caller must pass names such as
 * "@PROJECTID".
 */
namespace CaoProv.Redmine.Issues
{
    internal static class VariableNames
    {
        /// <summary>
        /// ID, author, creation time, update time, the new-issue flag and all name fields can be
        /// read but not written, since PutVariableValue has no branch for them.
        /// </summary>
        public const string ISSUE_ID = "@ID";
        public const string PROJECT_NAME = "@ProjectName";
        public const string PROJECT_ID = "@ProjectId";
        public const string TRACKER_NAME = "@TrackerName";
        public const string TRACKER_ID = "@TrackerId";
        public const string STATUS_NAME = "@StatusName";
        public const string STATUS_ID = "@StatusId";
        public const string PRIORITY_NAME = "@PriorityName";
        public const string PRIORITY_ID = "@PriorityId";
        public const string AUTHOR_NAME = "@AuthorName";
        public const string AUTHOR_ID = "@AuthorID";
        public const string ASSIGNED_TO_NAME = "@AssignedToName";
        public const string ASSIGNED_TO_ID = "@AssignedToId";
        public const string CATEGORY_NAME = "@CategoryName";
        public const string CATEGORY_ID = "@CategoryId";
        public const string PARENT_ISSUE_ID = "@ParentIssueId";
        public const string SUBJECT = "@Subject";
        public const string DESCRIPTION = "@Description";
        public const string START_DATE = "@StartDate";
        public const string DUE_DATE = "@DueDate";
        public const string DONE_RATIO = "@DoneRatio";
        public const string ESTIMATED_HOURS = "@EstimatedHours";
        public const string CREATED_ON = "@CreatedOn";
        public const string UPDATED_ON = "@UpdatedOn";
        public const string IS_NEW_ISSUE = "@IsNewIssue";
    }
}
