/*
 * Defines the management console's command-line switches: a command switch and option switches for
 * server, backup, restore, log shipping, notification, scheduling, printing and policy deployment.
 * The constructor works in three steps. It registers nine categories with the base collection,
 * builds each switch with its names, localized help text and sometimes a default, and then adds
 * each switch to one category. The switch objects stay in internal properties, so other console
 * code reads values through the same instances the categories hold. Switches are registered only
 * inside the constructor.
 */
using SelsaRen.Common.Cli;
using SelsaRen.Manage.Console.Properties;
namespace SelsaRen.Manage.ConsoleApp.CLI
{
    public class ManageSwitchCollection : CliSwitchCollection
    {
        #region Default values

        /// <summary>
        /// Only the Server switch uses this constant; every other default is written inline as a
        /// literal at its switch.
        /// </summary>
        private const string DEFAULT_SERVER_NAME = "(local)";
        #endregion Default values

        public ManageSwitchCollection()
        {
            #region Categories

            // Each AddCategory call takes a key equal to the property name and a localized caption
            // from CliStrings, and the returned category is kept so switches can be added later.
            // The command category is the only one filled inside this region, right after its
            // switch is built.
            CommandOptions = base.AddCategory("CommandOptions", CliStrings.CommandOptions);
            // The command switch is multi-valued, so more than one command name can be supplied,
            // and it is built without a default argument.
            CommandName = new CliMultiStringSwitch("c", "cmd", CliStrings.HelpCommand);
            CommandOptions.Add(CommandName);

            // All remaining categories are created before any switch is added, because the Add
            // calls in the last region need these properties to be non-null; moving those calls
            // above this block would throw a NullReferenceException.
            ServerOptions = base.AddCategory("ServerOptions", CliStrings.ServerOptions);
            BackupOptions = base.AddCategory("BackupOptions", CliStrings.BackupOptions);
            RestoreOptions = base.AddCategory("RestoreOptions", CliStrings.RestoreOptions);
            LogShippingOptions = base.AddCategory("LogShippingOptions", CliStrings.LogShippingOptions);
            NotificationOptions = base.AddCategory("NotificationOptions", CliStrings.NotificationOptions);
            SchedulerOptions = base.AddCategory("SchedulerOptions", CliStrings.SchedulerOptions);
            PrinterOptions = base.AddCategory("PrinterOptions", CliStrings.PrinterOptions);
            DeployPolicyOptions = base.AddCategory("DeployPolicyOptions", CliStrings.DeployPolicyOptions);

            #endregion Categories

            #region Switches

            // Arguments are short name, long name, help text and, where present, a default of the
            // switch's value type; switches built with three arguments get no default.
            Server = new CliStringSwitch("s", "server", CliStrings.HelpConnectionServer, DEFAULT_SERVER_NAME);
            Databases = new CliMultiStringSwitch("dbs", "databases", CliStrings.HelpConnectionDatabase);
            // BackupType defaults to "Full" and CompressionType below to "Default"; both are plain
            // strings, so no check of their spelling happens in this class.
            BackupType = new CliStringSwitch("bt", "backuptype", CliStrings.HelpBackupType, "Full");
            // Both backup-set text defaults are templates with percent-delimited tokens such as
            // %DATABASE%; this class stores them as literal text and replaces no token.
            BackupsetName = new CliStringSwitch("bsn", "name", CliStrings.HelpBackupsetName, "%DATABASE% - %BACKUPTYPE%%DATE%%TIME24H%");
            BackupsetDescription = new CliStringSwitch("des", "description", CliStrings.HelpBackupsetDescription, "%BACKUPTYPE% of %DATABASE% on %DATE%  %TIME24H%");
            BackupDestinations = new CliMultiStringSwitch("l", "destinations", CliStrings.HelpBackupsetDestination);
            BackupMirrors = new CliMultiStringSwitch("m", "mirror", CliStrings.HelpMirrorDestination);
            CompressionType = new CliStringSwitch("com", "compression", CliStrings.HelpCompressionType, "Default");
            UseInit = new CliBooleanSwitch("ui", "useinit", CliStrings.HelpUseInit, false);
            UseFormat = new CliBooleanSwitch("uf", "useformat", CliStrings.HelpUseFormat, false);
            CopyOnly = new CliBooleanSwitch("co", "copyonly", CliStrings.HelpCopyOnly, false);
            // RetainBackupSetDays is the only integer switch in the collection, with a default of
            // 5.
            RetainBackupSetDays = new CliIntegerSwitch("rbsd", "retainbackupsetdays", CliStrings.HelpRetainBackupSet, 5);
            DoNotCheckBackupSet = new CliBooleanSwitch("nbs", "donotcheckbackupset", CliStrings.HelpDoNotCheckBackupSet, false);
            VerifyBackupWhenFinished = new CliBooleanSwitch("vb", "verifybackup", CliStrings.HelpVerifyBackupWhenFinished, false);
            PerformChecksumBeforeWritingToMedia = new CliBooleanSwitch("pc", "performchecksum", CliStrings.HelpPerformChecksumBeforeWritingToMedia, false);
            ContinueOnError = new CliBooleanSwitch("coe", "continueonerror", CliStrings.HelpContinueOnError, false);
            // The long name is spelled "encryptionalghoritm", and users must type that exact text;
            // changing it changes which command lines are accepted.
            EncryptionAlghoritm = new CliStringSwitch("encalg", "encryptionalghoritm", CliStrings.HelpEncryptionAlghoritm, "AES 128");
            EncryptionType = new CliStringSwitch("enctyp", "encryptiontype", CliStrings.HelpEncryptionType, "ServerCertificate");
            // EncryptorName gets no default, unlike the algorithm and type switches just above it.
            EncryptorName = new CliStringSwitch("encn", "encryptionname", CliStrings.HelpEncryptorName);
            Filegroups = new CliMultiStringSwitch("fg", "filegroups", CliStrings.HelpDatabaseFilegroups);
            // KillAllConnections, OverwriteExistingDatabase, UseDefaultDataFolder and InitDest
            // default to true; every other boolean switch here defaults to false.
            KillAllConnections = new CliBooleanSwitch("kconn", "killconn", CliStrings.HelpKillAllConnections, true);
            OverwriteExistingDatabase = new CliBooleanSwitch("ow", "overwrite", CliStrings.HelpOverwriteExistingDatabase, true);
            SpecificBackupFiles = new CliMultiStringSwitch("sbf", "specificbackupfiles", CliStrings.HelpSpecificBackupFiles);
            // The default "latestfull" is kept in lower case, while BackupType's default "Full" is
            // capitalized; each string is passed exactly as written.
            RestoreType = new CliStringSwitch("rt", "restoretype", CliStrings.HelpRestoreType, "latestfull");
            UseDefaultDataFolder = new CliBooleanSwitch("uddf", "usedefaultdatafolder", CliStrings.HelpUseDefaultDataFolders, true);
            // DataFilesFolder and LogFilesFolder have no default, while the UseDefaultDataFolder
            // switch just above them defaults to true.
            DataFilesFolder = new CliStringSwitch("dff", "datafilesfolder", CliStrings.HelpDataFilesFolder);
            LogFilesFolder = new CliStringSwitch("lff", "logfilesfolder", CliStrings.HelpLogFilesFolder);
            FolderScan = new CliMultiStringSwitch("fs", "folderscan", CliStrings.HelpFolderScan);
            LogShippingSource = new CliMultiStringSwitch("tls", "tlogsource", CliStrings.HelpLogShippingSource);
            LogShippingDestinations = new  CliMultiStringSwitch("tld", "tlogdests", CliStrings.HelpLogShippingDestinations);
            // Notification, Filter and the three scheduler switches are multi-valued, so each can
            // carry several entries.
            Notification = new CliMultiStringSwitch("notify", "notifyevents", CliStrings.HelpNotificationOptions);
            // InitDest is built here between notification and filter switches but is added to the
            // log-shipping category further down.
            InitDest = new CliBooleanSwitch("ides", "initdest", CliStrings.HelpInitWithFullBackup, true);
            Filter = new CliMultiStringSwitch("fi","filter",CliStrings.HelpFilterOptions);
            Scheduler = new CliMultiStringSwitch("sch", "scheduler", CliStrings.HelpScheduler);
            BackupScheduler = new CliMultiStringSwitch("bsch", "backupscheduler", CliStrings.HelpBackupScheduler);
            RestoreScheduler = new CliMultiStringSwitch("rsch", "restorescheduler", CliStrings.HelpRestoreScheduler);
            // PolicyName takes a single value, while the policy encryptor and source switches
            // accept several.
            PolicyName = new CliStringSwitch("pn", "policyname", CliStrings.HelpDeployBackupPolicyName);
            PolicyEncryptor = new CliMultiStringSwitch("pe", "policyencryptor", CliStrings.HelpDeployerPolicyEncryptor);
            PolicySource = new CliMultiStringSwitch("ps", "policysource", CliStrings.HelpDeployerPolicySource);
            #endregion Switches

            #region Adding Switches to Categories

            // Server options category
            ServerOptions.Add(Server);
            // The server category holds only the server name and the database list.
            ServerOptions.Add(Databases);

            // Backup options category
            BackupOptions.Add(BackupType);
            // The backup category receives eighteen switches, from BackupType through Filegroups.
            BackupOptions.Add(BackupsetName);
            BackupOptions.Add(BackupsetDescription);
            BackupOptions.Add(BackupDestinations);
            BackupOptions.Add(BackupMirrors);
            BackupOptions.Add(CompressionType);
            BackupOptions.Add(UseInit);
            BackupOptions.Add(UseFormat);
            BackupOptions.Add(CopyOnly);
            BackupOptions.Add(RetainBackupSetDays);
            BackupOptions.Add(DoNotCheckBackupSet);
            BackupOptions.Add(VerifyBackupWhenFinished);
            BackupOptions.Add(PerformChecksumBeforeWritingToMedia);
            BackupOptions.Add(ContinueOnError);
            BackupOptions.Add(EncryptionAlghoritm);
            BackupOptions.Add(EncryptionType);
            BackupOptions.Add(EncryptorName);
            BackupOptions.Add(Filegroups);

            // Restore options category
            RestoreOptions.Add(KillAllConnections);
            // The restore category receives eight switches, from KillAllConnections through
            // FolderScan.
            RestoreOptions.Add(OverwriteExistingDatabase);
            RestoreOptions.Add(SpecificBackupFiles);
            RestoreOptions.Add(RestoreType);
            RestoreOptions.Add(UseDefaultDataFolder);
            RestoreOptions.Add(DataFilesFolder);
            RestoreOptions.Add(LogFilesFolder);
            RestoreOptions.Add(FolderScan);

            //Log Shipping Options Category
            LogShippingOptions.Add(LogShippingSource);
            LogShippingOptions.Add(LogShippingDestinations);
            // InitDest is registered here, so it is grouped with the log-shipping source and
            // destination switches rather than with Notification.
            LogShippingOptions.Add(InitDest);
            //Schedule Options Category
            SchedulerOptions.Add(Scheduler);
            // The general, backup and restore scheduler switches all go to one scheduler category.
            SchedulerOptions.Add(BackupScheduler);
            SchedulerOptions.Add(RestoreScheduler);

             //Notification options Category
            NotificationOptions.Add(Notification);
            //Printer options category
            PrinterOptions.Add(Filter);
            //Policy Deployer Options Category
            DeployPolicyOptions.Add(PolicyName);
            // After the last policy switch is added, each of the thirty-nine switches built above
            // belongs to exactly one category, and CommandName belongs to the command category.
            DeployPolicyOptions.Add(PolicyEncryptor);
            DeployPolicyOptions.Add(PolicySource);
            #endregion Adding Switches to Categories
        }

        #region Properties

        /// <summary>
        /// Only the constructor assigns these properties in this class. A switch assigned through a
        /// setter later would not be added to any category, because Add is called only in the
        /// constructor.
        /// </summary>
        internal CliCategory CommandOptions { get; set; }
        internal CliMultiStringSwitch CommandName { get; set; }

        internal CliCategory ServerOptions { get; set; }
        internal CliCategory BackupOptions { get; set; }
        internal CliCategory RestoreOptions { get; set; }
        internal CliCategory LogShippingOptions { get; set; }
        internal CliCategory NotificationOptions { get; set; }
        internal CliCategory SchedulerOptions { get; set; }
        internal CliCategory PrinterOptions { get; set; }
        internal CliCategory DeployPolicyOptions { get; set; }

        /// <summary>
        /// Each switch property has its concrete switch type (string, multi-string, boolean or
        /// integer), so callers get typed access without casting.
        /// </summary>
        internal CliStringSwitch Server { get; set; }
        internal CliMultiStringSwitch Databases { get; set; }
        internal CliStringSwitch BackupType { get; set; }
        internal CliStringSwitch BackupsetName { get; set; }
        internal CliStringSwitch BackupsetDescription { get; set; }
        internal CliMultiStringSwitch BackupDestinations { get; set; }
        internal CliMultiStringSwitch BackupMirrors { get; set; }
        internal CliStringSwitch CompressionType { get; set; }
        internal CliBooleanSwitch UseInit { get; set; }
        internal CliBooleanSwitch UseFormat { get; set; }
        internal CliBooleanSwitch CopyOnly { get; set; }
        internal CliIntegerSwitch RetainBackupSetDays { get; set; }
        internal CliBooleanSwitch DoNotCheckBackupSet { get; set; }
        internal CliBooleanSwitch VerifyBackupWhenFinished { get; set; }
        internal CliBooleanSwitch PerformChecksumBeforeWritingToMedia { get; set; }
        internal CliBooleanSwitch ContinueOnError { get; set; }
        internal CliStringSwitch EncryptionAlghoritm { get; set; }
        internal CliStringSwitch EncryptionType { get; set; }
        internal CliStringSwitch EncryptorName { get; set; }
        internal CliMultiStringSwitch Filegroups { get; set; }

        /// <summary>
        /// These restore properties hold the same instances that the constructor added to
        /// RestoreOptions.
        /// </summary>
        internal CliBooleanSwitch KillAllConnections { get; set; }
        internal CliBooleanSwitch OverwriteExistingDatabase { get; set; }
        internal CliMultiStringSwitch SpecificBackupFiles { get; set; }
        internal CliStringSwitch RestoreType { get; set; }
        internal CliBooleanSwitch UseDefaultDataFolder { get; set; }
        internal CliStringSwitch DataFilesFolder { get; set; }
        internal CliStringSwitch LogFilesFolder { get; set; }
        internal CliMultiStringSwitch FolderScan { get; set; }

        /// <summary>
        /// Log-shipping source and destinations are both multi-valued; InitDest, their third
        /// category member, is declared further down.
        /// </summary>
        internal CliMultiStringSwitch LogShippingSource { get; set; }
        internal CliMultiStringSwitch LogShippingDestinations { get; set; }

        internal CliMultiStringSwitch Scheduler { get; set; }
        internal CliMultiStringSwitch BackupScheduler { get; set; }
        internal CliMultiStringSwitch RestoreScheduler { get; set; }

        internal CliMultiStringSwitch Notification { get; set; }
        /// <summary>
        /// Declared beside Notification, but registered under the log-shipping category.
        /// </summary>
        internal CliBooleanSwitch InitDest { get; set; }

        /// <summary>
        /// Filter is the only member of the printer category.
        /// </summary>
        internal CliMultiStringSwitch Filter { get; set; }
        internal CliMultiStringSwitch PolicySource { get; set; }
        internal CliStringSwitch PolicyName { get; set; }
        /// <summary>
        /// PolicyEncryptor and PolicySource are declared in a different order from the one used
        /// when they are added to DeployPolicyOptions.
        /// </summary>
        internal CliMultiStringSwitch PolicyEncryptor { get; set; }
        #endregion Properties
    }
}
