// Stand-in for the central controller dispatcher, the service that commands the agents on the
// SQL Servers; it is not rebuilt here. It answers the calls of CentralController on a loopback
// port from a data file (agents with their servers and databases, policies, earlier alerts) and
// from what it is sent: scheduled jobs are kept and listed, and an executed command is recorded
// as an alert and answered. Nothing runs on any SQL Server. Given the address of a central
// repository database, it also writes its CRD configuration file naming that database.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using SelsaRen.Manage.Shared;

namespace SelsaRen.Stubs.Dispatcher
{
    /// <summary>
    /// What the dispatcher knows at start.
    /// </summary>
    [DataContract]
    public class DispatcherData
    {
        [DataMember]
        public List<SqlServerInfo> Servers { get; set; }

        [DataMember]
        public List<BackupPolicy> Policies { get; set; }

        [DataMember]
        public List<Alert> Alerts { get; set; }
    }

    internal static class Program
    {
        private static DispatcherData m_data;
        private static readonly List<JobInfo> m_jobs = new List<JobInfo>();

        /// <summary>
        /// Dispatcher.exe port datafile [crdaddress]: serves http://127.0.0.1:port/ until killed.
        /// </summary>
        private static void Main(string[] args)
        {
            m_data = GenericDataContractSerializer.FromByteArray<DispatcherData>(File.ReadAllBytes(args[1]));
            if (args.Length > 2)
                WriteCrdConfiguration(args[2]);

            var listener = new HttpListener();
            string prefix = string.Format("http://127.0.0.1:{0}/", args[0]);
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Listening on " + prefix);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                byte[] request;
                using (var body = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(body);
                    request = body.ToArray();
                }

                byte[] answer = Answer(context.Request.Url.AbsolutePath.Trim('/'), request);
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        private static byte[] Answer(string call, byte[] request)
        {
            switch (call)
            {
                case "Ping":
                    bool requireAgents = GenericDataContractSerializer.FromByteArray<bool>(request);
                    return GenericDataContractSerializer.ToByteArray(!requireAgents || m_data.Servers.Count > 0);
                case "GetAllRegisteredAgents":
                    return GenericDataContractSerializer.ToByteArray(m_data.Servers.Select(server => server.Address).ToList());
                case "GetServerInfo":
                    return GenericDataContractSerializer.ToByteArray(GetServerInfo(GenericDataContractSerializer.FromByteArray<DatabaseInfo>(request)));
                case "ScheduleJobs":
                    m_jobs.Add(GenericDataContractSerializer.FromByteArray<JobInfo>(request));
                    return GenericDataContractSerializer.ToByteArray(new OperationStatus { Succeded = true });
                case "ExecuteCommand":
                    return GenericDataContractSerializer.ToByteArray(Execute(GenericDataContractSerializer.FromByteArray<JobInfo>(request)));
                case "GetJobs":
                    return GenericDataContractSerializer.ToByteArray(m_jobs);
                case "GetAlerts":
                    int lastNDays = GenericDataContractSerializer.FromByteArray<AlertFilter>(request).LastNDays;
                    return GenericDataContractSerializer.ToByteArray(m_data.Alerts.Where(alert => lastNDays == 0 || alert.Time >= DateTime.Now.AddDays(-lastNDays)).ToList());
                case "GetPolicies":
                    return GenericDataContractSerializer.ToByteArray(m_data.Policies);
                default:
                    throw new NotSupportedException(call);
            }
        }

        /// <summary>
        /// Names the CRD database on the SQL Server at the address, such as "127.0.0.1,14330", in
        /// the dispatcher's CRD configuration file.
        /// </summary>
        private static void WriteCrdConfiguration(string sqlAddress)
        {
            var crd = new SqlConnectionInfo
            {
                InstanceAddress = new SqlInstanceAddress { InstanceName = "CRD", SqlAddress = sqlAddress },
                DatabaseName = "CRD",
                UserName = "sa",
                Password = "sa"
            };
            Directory.CreateDirectory(Path.GetDirectoryName(Utils.DispatcherCrdConfig));
            GenericDataContractSerializer.SerializeEncrypted(new List<SqlConnectionInfo> { crd }, Utils.DispatcherCrdConfig);
        }

        /// <summary>
        /// The server of the instance, with all its databases or only the one named.
        /// </summary>
        private static SqlServerInfo GetServerInfo(DatabaseInfo request)
        {
            SqlServerInfo server = m_data.Servers.First(item => item.Address.InstanceName == request.Address.InstanceName);
            return new SqlServerInfo
            {
                Address = server.Address,
                DefaultBackupDirectory = server.DefaultBackupDirectory,
                Databases = server.Databases.Where(database => request.Name == null || database.Name == request.Name).ToList()
            };
        }

        /// <summary>
        /// Records the job's command as a successful alert and answers it.
        /// </summary>
        private static OperationStatus Execute(JobInfo job)
        {
            m_data.Alerts.Add(new Alert
            {
                Status = AlertStatus.Success,
                Action = job.Command.Action,
                ServerInstance = job.Command.ServerInstance,
                Database = job.Command.DatabaseName,
                Message = job.Command.Action + " executed",
                Time = DateTime.Now
            });
            return new OperationStatus { Succeded = true };
        }
    }
}
