/*
 * Defines data contracts for reading one issue: GetData wraps the "issue" object, whose fields map
 * to GetIssueData. References such as project, tracker and status come back as FieldData id/name
 * pairs, and custom fields come back as CustomFieldData entries. Dates arrive as strings held in
 * private DataMember fields and are parsed only when the public DateTime? properties are read. A
 * malformed date therefore does not break deserialization but throws on access.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CaoProv.Redmine.Issues
{
    [DataContract]
    class GetData : JsonData
    {
        [DataMember(Name = "issue")]
        public GetIssueData Issue { set; get; }
    }

    [DataContract]
    class GetIssueData : JsonData
    {
        [DataMember(Name = "id")]
        public Int32? ID { set; get; }

        [DataMember(Name = "project")]
        public FieldData Project { set; get; }

        [DataMember(Name = "tracker")]
        public FieldData Tracker { set; get; }

        [DataMember(Name = "status")]
        public FieldData Status { set; get; }

        [DataMember(Name = "priority")]
        public FieldData Priority { set; get; }

        [DataMember(Name = "author")]
        public FieldData Author { set; get; }

        [DataMember(Name = "assigned_to")]
        public FieldData AssignedTo { set; get; }

        [DataMember(Name = "parent")]
        public FieldData Parent { set; get; }

        [DataMember(Name = "category")]
        public FieldData Category { set; get; }

        [DataMember(Name = "subject")]
        public String Subject { set; get; }

        [DataMember(Name = "description")]
        public String Description { set; get; }

        /// <summary>
        /// DataContractSerializer reads private fields marked DataMember, so the raw string is what
        /// maps to JSON and the public property beside it is not serialized.
        /// </summary>
        [DataMember(Name = "start_date")]
        private String _startDate;
        public DateTime? StartDate
        {
            get
            {
                // Null and empty both read as "no date"; any other text goes to DateTime.Parse in
                // the invariant culture and throws if it cannot be parsed.
                if (!string.IsNullOrEmpty(_startDate))
                {
                    return DateTime.Parse(_startDate, System.Globalization.CultureInfo.InvariantCulture);
                }

                return null;
            }
            set
            {
                // The setter stores DateTime.ToString() under the current culture, not a fixed
                // wire format, so the getter may not read it back under every culture.
                this._startDate = value == null ? null : value.ToString();
            }
        }

        [DataMember(Name = "due_date")]
        private String _dueDate;
        public DateTime? DueDate
        {
            get
            {
                // Same rules as StartDate: null or empty gives null, and other text is parsed in
                // the invariant culture.
                if (!string.IsNullOrEmpty(_dueDate))
                {
                    return DateTime.Parse(_dueDate, System.Globalization.CultureInfo.InvariantCulture);
                }

                return null;
            }
            set
            {
                this._dueDate = value == null ? null : value.ToString();
            }
        }

        [DataMember(Name = "done_ratio")]
        public Nullable<Double> DoneRatio { set; get; }

        [DataMember(Name = "estimated_hours")]
        public Nullable<Double> EstimatedHours { set; get; }

        [DataMember(Name = "custom_fields")]
        public List<CustomFieldData> CustomFields { set; get; }

        [DataMember(Name = "created_on")]
        private String _createdOn;
        public DateTime? CreatedOn
        {
            get
            {
                if (!string.IsNullOrEmpty(_createdOn))
                {
                    // Unlike the start and due dates, this parse uses the current culture. With
                    // default styles, a timestamp carrying a UTC marker or offset is converted to
                    // local time.
                    return DateTime.Parse(_createdOn);
                }

                return null;
            }
            set
            {
                this._createdOn = value == null ? null : value.ToString();
            }
        }

        [DataMember(Name = "updated_on")]
        private String _updatedOn;
        public DateTime? UpdatedOn
        {
            get
            {
                if (!string.IsNullOrEmpty(_updatedOn))
                {
                    // Parsed the same way as CreatedOn, in the current culture.
                    return DateTime.Parse(_updatedOn);
                }

                return null;
            }
            set
            {
                this._updatedOn = value == null ? null : value.ToString();
            }
        }
    }
}
