using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelsaRen.Manage.Shared
{
    /// <summary>
    /// A SQL Server instance: its name and the address to connect to.
    /// </summary>
    [DataContract]
    public class SqlInstanceAddress
    {
        [DataMember]
        public string InstanceName { get; set; }

        [DataMember]
        public string SqlAddress { get; set; }
    }

    /// <summary>
    /// A SQL Server instance with its databases.
    /// </summary>
    [DataContract]
    public class SqlServerInfo
    {
        [DataMember]
        public SqlInstanceAddress Address { get; set; }

        [DataMember]
        public List<DatabaseInfo> Databases { get; set; }

        [DataMember]
        public string DefaultBackupDirectory { get; set; }
    }

    [DataContract]
    public class DatabaseInfo
    {
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The instance that holds the database.
        /// </summary>
        [DataMember]
        public SqlInstanceAddress Address { get; set; }
    }

    /// <summary>
    /// How to connect to a database with a SQL Server login.
    /// </summary>
    [DataContract]
    public class SqlConnectionInfo
    {
        [DataMember]
        public SqlInstanceAddress InstanceAddress { get; set; }

        [DataMember]
        public string DatabaseName { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string Password { get; set; }
    }
}
