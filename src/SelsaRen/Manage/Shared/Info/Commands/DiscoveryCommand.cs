/*
 * Describes a discovery audit as a serializable CommandInfo. It holds the server that runs the
 * scan, an optional domain scan with its login, an optional IP range, and switches for each kind
 * of probe. The three overrides answer the base class: a fixed action name, the running server as
 * the instance, and no database; the dispatcher copies these into the alert it records.
 */
using System.Runtime.Serialization;

namespace SelsaRen.Manage.Shared.Info.Commands
{
    /// <summary>
    /// An audit that discovers SQL Server services in a domain or an IP range.
    /// </summary>
    [DataContract]
    public class DiscoveryCommand : CommandInfo
    {
        /// <summary>
        /// The SQL Server that runs the discovery.
        /// </summary>
        [DataMember]
        public string CommandTargetInfo { get; set; }

        [DataMember]
        public string ScheduleName { get; set; }

        [DataMember]
        public bool DomainScanEnabled { get; set; }

        [DataMember]
        public string DomainName { get; set; }

        [DataMember]
        public string DomainLogin { get; set; }

        [DataMember]
        public string DomainPassword { get; set; }

        [DataMember]
        public bool IpScanEnabled { get; set; }

        [DataMember]
        public string IpRangeFrom { get; set; }

        [DataMember]
        public string IpRangeTo { get; set; }

        [DataMember]
        public bool PortScanEnabled { get; set; }

        [DataMember]
        public bool ScmScanEnabled { get; set; }

        [DataMember]
        public bool WmiScanEnabled { get; set; }

        [DataMember]
        public bool SsrpScanEnabled { get; set; }

        [DataMember]
        public bool SQLScanEnabled { get; set; }

        [DataMember]
        public bool SSASScanEnabled { get; set; }

        [DataMember]
        public bool SSISScanEnabled { get; set; }

        [DataMember]
        public bool SSRSScanEnabled { get; set; }

        public override string Action
        {
            // A fixed name, not read from any member, so every discovery alert shows the same
            // Action.
            get { return "Discovery"; }
        }

        public override string ServerInstance
        {
            // The instance reported is the server that runs the discovery, not any server it
            // finds.
            get { return CommandTargetInfo; }
        }

        public override string DatabaseName
        {
            // Empty rather than null, because a discovery is aimed at no database.
            get { return string.Empty; }
        }
    }
}
