using System;
using System.Collections.Generic;
using System.Net;
using SelsaRen.Manage.Shared;

namespace SelsaRen.Manage.Communication
{
    /// <summary>
    /// Client of the central controller dispatcher, which runs and schedules the commands of the
    /// agents on the SQL Servers. Each call posts its argument as DataContract XML to
    /// "address/CallName" and reads the answer the same way.
    /// </summary>
    public class CentralController
    {
        private readonly string m_address;

        /// <param name="address">The dispatcher's address, such as http://127.0.0.1:8731/.</param>
        public CentralController(string address)
        {
            m_address = address.TrimEnd('/');
            Connected = Ping(false);
        }

        /// <summary>
        /// True when the dispatcher answered as the client was created.
        /// </summary>
        public bool Connected { get; private set; }

        /// <summary>
        /// Asks the dispatcher whether it runs; with requireAgents, whether it also has registered
        /// agents. False when no dispatcher answers at the address, or the address is not one.
        /// </summary>
        public bool Ping(bool requireAgents)
        {
            try
            {
                return Call<bool>("Ping", GenericDataContractSerializer.ToByteArray(requireAgents));
            }
            catch (Exception)
            {
                return false;
            }
        }

        public List<SqlInstanceAddress> GetAllRegisteredAgents()
        {
            return Call<List<SqlInstanceAddress>>("GetAllRegisteredAgents", new byte[0]);
        }

        /// <summary>
        /// Returns the instance with its databases: all of them, or only the one named.
        /// </summary>
        public SqlServerInfo GetServerInfo(SqlInstanceAddress instanceAddress, string databaseName)
        {
            var request = new DatabaseInfo { Address = instanceAddress, Name = databaseName };
            return Call<SqlServerInfo>("GetServerInfo", GenericDataContractSerializer.ToByteArray(request));
        }

        /// <summary>
        /// Has the dispatcher run the job on its schedule.
        /// </summary>
        public OperationStatus ScheduleJobs(JobInfo job)
        {
            return Call<OperationStatus>("ScheduleJobs", GenericDataContractSerializer.ToByteArray(job));
        }

        /// <summary>
        /// Runs the job's command now and returns its outcome.
        /// </summary>
        public OperationStatus ExecuteCommand(JobInfo job)
        {
            return Call<OperationStatus>("ExecuteCommand", GenericDataContractSerializer.ToByteArray(job));
        }

        /// <summary>
        /// Returns the scheduled jobs, oldest first.
        /// </summary>
        public List<JobInfo> GetJobs()
        {
            return Call<List<JobInfo>>("GetJobs", new byte[0]);
        }

        /// <summary>
        /// Returns the alerts that pass the filter, oldest first.
        /// </summary>
        public List<Alert> GetAlerts(AlertFilter filter)
        {
            return Call<List<Alert>>("GetAlerts", GenericDataContractSerializer.ToByteArray(filter));
        }

        public List<BackupPolicy> GetPolicies()
        {
            return Call<List<BackupPolicy>>("GetPolicies", new byte[0]);
        }

        private T Call<T>(string name, byte[] argument)
        {
            using (var client = new WebClient())
            {
                byte[] answer = client.UploadData(m_address + "/" + name, argument);
                return GenericDataContractSerializer.FromByteArray<T>(answer);
            }
        }
    }
}
