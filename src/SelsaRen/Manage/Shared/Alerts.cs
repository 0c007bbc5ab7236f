using System;
using System.Runtime.Serialization;

namespace SelsaRen.Manage.Shared
{
    /// <summary>
    /// What came of a command the dispatcher ran.
    /// </summary>
    [DataContract]
    public class Alert
    {
        [DataMember]
        public AlertStatus Status { get; set; }

        [DataMember]
        public string Action { get; set; }

        [DataMember]
        public string ServerInstance { get; set; }

        [DataMember]
        public string Database { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public DateTime Time { get; set; }
    }

    [DataContract]
    public class AlertFilter
    {
        /// <summary>
        /// Only alerts of the last so many days; 0 for all.
        /// </summary>
        [DataMember]
        public int LastNDays { get; set; }
    }

    [DataContract]
    public class OperationStatus
    {
        [DataMember]
        public bool Succeded { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
