using System.Collections.Generic;
using System.Linq;
using SelsaRen.Manage.CentralRepositoryDatabase;
using SelsaRen.Manage.Shared;

namespace SelsaRen.Manage.UI.Classes.Controller
{
    /// <summary>
    /// Keeps the connection to the central repository database (CRD) and schedules jobs in it.
    /// </summary>
    public class XController
    {
        private static readonly XController m_instance = new XController();

        private XController()
        {
        }

        public static XController Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// The CRD; null until UpdateCrdConnection has read its connection.
        /// </summary>
        public static CentralRepository Repository { get; private set; }

        /// <summary>
        /// Connects to the CRD that the dispatcher's CRD configuration file names.
        /// </summary>
        public void UpdateCrdConnection()
        {
            Repository = new CentralRepository(GenericDataContractSerializer.DeserializeEncrypted<SqlConnectionInfo>(Utils.DispatcherCrdConfig).First());
        }

        /// <summary>
        /// Saves the job in the CRD, with the imported servers as its related servers.
        /// </summary>
        public void ScheduleJob(JobInfo job, List<string> importedServerNames)
        {
            job.RelatedServers.AddRange(importedServerNames
                .Where(name => name.Length > 0)
                .Select(name => new SqlServerInfo { Address = new SqlInstanceAddress { InstanceName = name } }));
            Repository.SaveJob(job);
        }
    }
}
