using System.Collections.Generic;
using System.Runtime.Serialization;
using SelsaRen.Manage.Shared.Info.Commands;

namespace SelsaRen.Manage.Shared
{
    /// <summary>
    /// A command that a job runs on a SQL Server instance.
    /// </summary>
    [DataContract]
    [KnownType(typeof(BackupCommand))]
    [KnownType(typeof(RestoreCommand))]
    [KnownType(typeof(LogShippingBackupCommand))]
    [KnownType(typeof(LogShippingRestoreCommand))]
    [KnownType(typeof(DiscoveryCommand))]
    public abstract class CommandInfo
    {
        /// <summary>
        /// What the command does, as the job and alert tables print it.
        /// </summary>
        public abstract string Action { get; }

        public abstract string ServerInstance { get; }

        public abstract string DatabaseName { get; }
    }

    [DataContract]
    public class BackupCommand : CommandInfo
    {
        [DataMember]
        public DatabaseInfo Database { get; set; }

        [DataMember]
        public BackupType BackupType { get; set; }

        [DataMember]
        public BackupComponent BackupComponent { get; set; }

        [DataMember]
        public string[] FilesOrFilegroups { get; set; }

        [DataMember]
        public string BackupsetName { get; set; }

        [DataMember]
        public string BackupsetDescription { get; set; }

        [DataMember]
        public string[] Destinations { get; set; }

        [DataMember]
        public string[] Mirrors { get; set; }

        [DataMember]
        public bool UseInit { get; set; }

        [DataMember]
        public bool UseFormat { get; set; }

        [DataMember]
        public bool TruncateTransactionLog { get; set; }

        [DataMember]
        public bool CopyOnly { get; set; }

        [DataMember]
        public int RetainDays { get; set; }

        [DataMember]
        public bool UseSkip { get; set; }

        [DataMember]
        public bool VerifyBackup { get; set; }

        [DataMember]
        public bool UseChecksum { get; set; }

        [DataMember]
        public bool ContinueOnError { get; set; }

        [DataMember]
        public BackupCompression Compression { get; set; }

        [DataMember]
        public EncryptionAlghoritm EncryptionAlghoritm { get; set; }

        [DataMember]
        public EncryptorType EncryptorType { get; set; }

        /// <summary>
        /// The certificate or key that encrypts the backup; null for no encryption.
        /// </summary>
        [DataMember]
        public string EncryptorName { get; set; }

        /// <summary>
        /// The backup file to copy to the network share once written.
        /// </summary>
        [DataMember]
        public string CopyFromLocalFolder { get; set; }

        [DataMember]
        public string CopyToNetworkShare { get; set; }

        public override string Action
        {
            get { return "Backup"; }
        }

        public override string ServerInstance
        {
            get { return Database.Address.InstanceName; }
        }

        public override string DatabaseName
        {
            get { return Database.Name; }
        }

        /// <summary>
        /// Returns a deep copy of the command.
        /// </summary>
        public static BackupCommand Copy(BackupCommand command)
        {
            return GenericDataContractSerializer.Copy(command);
        }
    }

    [DataContract]
    public class RestoreCommand : CommandInfo
    {
        [DataMember]
        public SqlInstanceAddress InstanceAddress { get; set; }

        [DataMember]
        public string Database { get; set; }

        [DataMember]
        public bool CreateNewDatabase { get; set; }

        [DataMember]
        public bool KillExistingConnections { get; set; }

        [DataMember]
        public bool OverwriteExistingDatabase { get; set; }

        [DataMember]
        public RestoreFrom RestoreFrom { get; set; }

        [DataMember]
        public string[] BackupFiles { get; set; }

        [DataMember]
        public List<FoldersScanPattern> Patterns { get; set; }

        [DataMember]
        public PatternRestoreType RestoreType { get; set; }

        /// <summary>
        /// Folders of the restored files; null for the server's default folders.
        /// </summary>
        [DataMember]
        public DataFolders DataFolders { get; set; }

        [DataMember]
        public RecoveryOptions Recovery { get; set; }

        /// <summary>
        /// The backup file to copy from the network share before the restore.
        /// </summary>
        [DataMember]
        public string CopyFromNetworkShares { get; set; }

        [DataMember]
        public string CopyToLocalFolder { get; set; }

        public override string Action
        {
            get { return "Restore"; }
        }

        public override string ServerInstance
        {
            get { return InstanceAddress.InstanceName; }
        }

        public override string DatabaseName
        {
            get { return Database; }
        }
    }

    /// <summary>
    /// The log backup side of log shipping: backs the log up to a local folder and copies it to
    /// the network location.
    /// </summary>
    [DataContract]
    public class LogShippingBackupCommand : CommandInfo
    {
        [DataMember]
        public SqlInstanceAddress Server { get; set; }

        [DataMember]
        public string Database { get; set; }

        [DataMember]
        public string LocalFolderLocation { get; set; }

        [DataMember]
        public string NetworkLocation { get; set; }

        public override string Action
        {
            get { return "Log shipping backup"; }
        }

        public override string ServerInstance
        {
            get { return Server.InstanceName; }
        }

        public override string DatabaseName
        {
            get { return Database; }
        }
    }

    /// <summary>
    /// The restore side of log shipping: copies the logs of the source database from the network
    /// location to a local folder and restores them.
    /// </summary>
    [DataContract]
    public class LogShippingRestoreCommand : CommandInfo
    {
        [DataMember]
        public SqlInstanceAddress Server { get; set; }

        [DataMember]
        public string Database { get; set; }

        [DataMember]
        public SqlInstanceAddress SourceServer { get; set; }

        [DataMember]
        public string SourceDatabase { get; set; }

        [DataMember]
        public string NetworkLocation { get; set; }

        [DataMember]
        public string LocalFolder { get; set; }

        [DataMember]
        public RecoveryOptions RecoveryMode { get; set; }

        [DataMember]
        public bool DisconectUsers { get; set; }

        [DataMember]
        public DataFolders DataFolders { get; set; }

        public override string Action
        {
            get { return "Log shipping restore"; }
        }

        public override string ServerInstance
        {
            get { return Server.InstanceName; }
        }

        public override string DatabaseName
        {
            get { return Database; }
        }
    }

    /// <summary>
    /// Backup files in Path whose names match FilenamePattern.
    /// </summary>
    [DataContract]
    public class FoldersScanPattern
    {
        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public string FilenamePattern { get; set; }

        [DataMember]
        public bool SearchSubfolders { get; set; }
    }

    [DataContract]
    public class DataFolders
    {
        [DataMember]
        public string DataFolder { get; set; }

        [DataMember]
        public string LogFolder { get; set; }
    }
}
