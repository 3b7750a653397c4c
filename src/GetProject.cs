/*
 * Contracts for project listings and lookup lists. GetProjectListData carries one page of projects
 * plus limit, offset and total_count, which are plain Int32 values and read as 0 when absent.
 * Tracker, status and category lists reuse FieldData for their id/name entries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CaoProv.Redmine.Issues
{
    [DataContract]
    class GetProjectListData : JsonData
    {
        [DataMember(Name = "projects")]
        public List<GetProjectData> Projects { set; get; }

        [DataMember(Name = "limit")]
        public Int32 Limit { set; get; }
        
        [DataMember(Name = "offset")]
        public Int32 Offset { set; get; }

        [DataMember(Name = "total_count")]
        public Int32 TotalCount { set; get; }
    }

    [DataContract]
    class GetProjectData : JsonData
    {
        [DataMember(Name = "id")]
        public Int32 ID { set; get; }

        [DataMember(Name = "name")]
        public String Name { set; get; }

        [DataMember(Name = "identifier")]
        public String Identifier { set; get; }

        [DataMember(Name = "description")]
        public String Description { set; get; }

        [DataMember(Name = "status")]
        public String Status { set; get; }

        [DataMember(Name = "created_on")]
        private String _createdOn;
        /// <summary>
        /// Read-only: deserialization fills the raw string, which is parsed with the current
        /// culture on each read. Null or empty gives null, and text that cannot be parsed throws.
        /// </summary>
        public DateTime? CreatedOn
        {
            get
            {
                if (!string.IsNullOrEmpty(_createdOn))
                {
                    return DateTime.Parse(_createdOn);
                }

                return null;
            }
        }

        [DataMember(Name = "updated_on")]
        private String _updatedOn;
        /// <summary>
        /// Same parsing as CreatedOn.
        /// </summary>
        public DateTime? UpdatedOn
        {
            get
            {
                if (!string.IsNullOrEmpty(_updatedOn))
                {
                    return DateTime.Parse(_updatedOn);
                }

                return null;
            }
        }

        /// <summary>
        /// A parent project reference, left null when the JSON has no parent.
        /// </summary>
        [DataMember(Name = "parent")]
        public FieldData Parent { set; get; }
    }

    [DataContract]
    class TrackerListData : JsonData
    {
        [DataMember(Name = "trackers")]
        public List<FieldData> Trackers { set; get; }
    }

    [DataContract]
    class StatusListData : JsonData
    {
        [DataMember(Name = "issue_statuses")]
        public List<FieldData> Statuses { set; get; }
    }

    [DataContract]
    class CategoryListData : JsonData
    {
        [DataMember(Name = "issue_categories")]
        public List<FieldData> Categories { set; get; }
    }
}
