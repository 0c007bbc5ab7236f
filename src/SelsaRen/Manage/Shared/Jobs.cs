using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelsaRen.Manage.Shared.Info;

namespace SelsaRen.Manage.Shared
{
    /// <summary>
    /// A command to run on an instance, now or on a schedule, with its notification.
    /// </summary>
    [DataContract]
    public class JobInfo
    {
        [DataMember]
        public SqlInstanceAddress InstanceAddress { get; set; }

        [DataMember]
        public CommandInfo Command { get; set; }

        /// <summary>
        /// When the job runs; null to run it now.
        /// </summary>
        [DataMember]
        public ScheduleInfo Schedule { get; set; }

        /// <summary>
        /// Who is told of the result; null for nobody.
        /// </summary>
        [DataMember]
        public NotificationInfo Notification { get; set; }

        [DataMember]
        public List<SqlServerInfo> RelatedServers { get; set; }

        /// <summary>
        /// True for an audit job, such as a discovery.
        /// </summary>
        [DataMember]
        public bool IsAudit { get; set; }

        /// <summary>
        /// Returns a deep copy of the job: changing the copy's command leaves this job as it is.
        /// </summary>
        public JobInfo Copy()
        {
            return GenericDataContractSerializer.Copy(this);
        }
    }

    /// <summary>
    /// A named backup command with its schedule and notification, to deploy on databases.
    /// </summary>
    [DataContract]
    public class BackupPolicy
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public BackupCommand Command { get; set; }

        [DataMember]
        public ScheduleInfo Schedule { get; set; }

        [DataMember]
        public NotificationInfo Notification { get; set; }
    }

    /// <summary>
    /// The events on which e-mails are sent about a job.
    /// </summary>
    [DataContract]
    public class NotificationInfo
    {
        public NotificationInfo()
        {
        }

        /// <summary>
        /// Notifies every address given on the events given.
        /// </summary>
        public NotificationInfo(List<NotifyEvents> notifyEvents, List<string> emails)
        {
            NotifyOn = notifyEvents.Select(item => item == NotifyEvents.OnSuccess ? Enums.NotifyEvents.Success : Enums.NotifyEvents.Error).ToList();
            NotifyEmails = emails.Select(item => new EmailAddress { Checker = true, Email = item }).ToList();
        }

        [DataMember]
        public List<Enums.NotifyEvents> NotifyOn { get; set; }

        [DataMember]
        public List<EmailAddress> NotifyEmails { get; set; }

        /// <summary>
        /// How many notifications were sent.
        /// </summary>
        [DataMember]
        public int EventCount { get; set; }
    }
}
