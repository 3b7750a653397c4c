/*
 * Deserialized from JSON holding an "errors" array of message strings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CaoProv.Redmine.Issues
{
    [DataContract]
    class ErrorData : JsonData
    {
        [DataMember(Name = "errors")]
        public List<String> Errors { set; get; }
    }
}
