/*
 * Shared id/name contracts: FieldData for referenced records, and CustomFieldData, which adds a
 * string value, for custom fields in both the issue read and write bodies.
 */
using System;
using System.Runtime.Serialization;

namespace CaoProv.Redmine.Issues
{
    [DataContract]
    class CustomFieldData : JsonData
    {
        [DataMember(Name = "id")]
        public Int32 ID { set; get; }

        [DataMember(Name = "name", IsRequired = false)]
        public String Name { set; get; }

        [DataMember(Name = "value", IsRequired = false)]
        public String Value { set; get; }
    }

    [DataContract]
    class FieldData : JsonData
    {
        [DataMember(Name = "id")]
        public Int32 ID { set; get; }

        [DataMember(Name = "name", IsRequired = false)]
        public String Name { set; get; }
    }
}
