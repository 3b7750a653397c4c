/*
 * Describes what goes into writing an issue with attachments. UploadInfo holds a local file's
 * name, description, content type and bytes. The upload response's token comes back in
 * UploadFileResultData, and UploadFileData entries listed under "uploads" in UploadIssueData carry
 * such tokens in the issue body. UploadIssueData wraps its optional numeric and date fields in
 * ResetableValue objects created in its constructor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ORiN2.ManagedCaoProvBase;

namespace CaoProv.Redmine.Issues
{
    /// <summary>
    /// Not a data contract; instances are kept in UploadIssueData.UploadInfoList, which is excluded
    /// from serialization.
    /// </summary>
    class UploadInfo
    {
        public String Filename { set; get; }
        public String Description { set; get; }
        public String ContentType { set; get; }
        public Byte[] Data { set; get; }
    }


    [DataContract]
    class UploadFileResultData : JsonData
    {
        [DataMember(Name = "upload")]
        public UploadFileData UploadResult { set; get; }
    }

    [DataContract]
    class UploadFileData : JsonData
    {
        [DataMember(Name = "token")]
        public String Token { set; get; }
        [DataMember(Name = "filename")]
        public String Filename { set; get; }
        [DataMember(Name = "description")]
        public String Description { set; get; }
        [DataMember(Name = "content_type")]
        public String ContentType { set; get; }

    }

    [DataContract]
    class UploadData : JsonData
    {
        [DataMember(Name = "issue")]
        public UploadIssueData Issue { set; get; }
    }

    class UploadIssueData : JsonData
    {
        /// <summary>
        /// Every ResetableValue property starts as a new instance, so callers can use them without
        /// null checks. Subject, Description, Notes, PrivateNotes, CustomFields and the two upload
        /// lists stay null.
        /// </summary>
        public UploadIssueData()
        {
            ProjectId = new ResetableValue<int>();
            TrackerId = new ResetableValue<int>();
            StatusId = new ResetableValue<int>();
            PriorityId = new ResetableValue<int>();
            CategoryId = new ResetableValue<int>();
            AssignedToId = new ResetableValue<int>();
            ParentId = new ResetableValue<int>();
            StartDate = new ResetableValue<DateTime>();
            DueDate = new ResetableValue<DateTime>();
            DoneRatio = new ResetableValue<Double>();
            EstimatedHours = new ResetableValue<Double>();
        }


        [DataMember(Name = "project_id")]
        public ResetableValue<Int32> ProjectId { set; get; }

        [DataMember(Name = "tracker_id")]
        public ResetableValue<Int32> TrackerId { set; get; }

        [DataMember(Name = "status_id")]
        public ResetableValue<Int32> StatusId { set; get; }

        [DataMember(Name = "priority_id")]
        public ResetableValue<Int32> PriorityId { set; get; }

        [DataMember(Name = "subject")]
        public String Subject { set; get; }

        [DataMember(Name = "description")]
        public String Description { set; get; }

        [DataMember(Name = "category_id")]
        public ResetableValue<Int32> CategoryId { set; get; }

        [DataMember(Name = "custom_fields")]
        public List<CustomFieldData> CustomFields { set; get; }

        [DataMember(Name = "notes")]
        public String Notes { set; get; }

        /// <summary>
        /// Nullable, so the flag can be left unset.
        /// </summary>
        [DataMember(Name = "private_notes")]
        public Nullable<Boolean> PrivateNotes { set; get; }

        [DataMember(Name = "assigned_to_id")]
        public ResetableValue<Int32> AssignedToId { set; get; }

        [DataMember(Name = "parent_issue_id")]
        public ResetableValue<Int32> ParentId { set; get; }

        [DataMember(Name = "start_date")]
        public ResetableValue<DateTime> StartDate { set; get; }

        [DataMember(Name = "due_date")]
        public ResetableValue<DateTime> DueDate { set; get; }

        [DataMember(Name = "done_ratio")]
        public ResetableValue<Double> DoneRatio { set; get; }

        [DataMember(Name = "estimated_hours")]
        public ResetableValue<Double> EstimatedHours { set; get; }

        /// <summary>
        /// Entries use the same UploadFileData type that the upload response returns, so a returned
        /// token can be placed here.
        /// </summary>
        [DataMember(Name = "uploads")]
        public List<UploadFileData> Uploads { set; get; }

        /// <summary>
        /// Excluded from the serialized body; holds the raw file data alongside the issue fields.
        /// </summary>
        [IgnoreDataMember]
        public List<UploadInfo> UploadInfoList { set; get; }
     }
}
