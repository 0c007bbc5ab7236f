/*
 * Turns parsed command-line switches into backup, restore, log-shipping, policy-deployment and
 * print actions against a central controller. CreateSwitches stores the switch collection in
 * m_cliSwitches, which every other method reads. InitializeAndValidateOptions checks the switches
 * each command needs, and Process then dispatches on the command name. Each executor connects to a
 * CentralController, finds the SQL Server instance among the registered agents, wraps command
 * objects in JobInfo values with optional schedule and notification data, and passes them to
 * ProcessCommand. ProcessCommand schedules jobs that have a schedule and runs the rest at once;
 * the print commands fetch jobs or alerts and draw them as fixed-width text tables.
 */
namespace SelsaRen.Manage.ConsoleApp.CLI
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Text;
	using Common.Cli;
	using Common.Logging;
	using Console.Properties;
	using Manage.Communication;
	using Shared;
	using UI.Classes;

	/// <summary>
	/// Console application code
	/// </summary>
	public class ManageConsole : CliProcessor, IDisposable
	{
		#region Methods - Cli processor code

		/// <summary>
		/// Creates the switches.
		/// </summary>
		/// <returns></returns>
		protected override CliSwitchCollection CreateSwitches()
		{
			// The collection is kept in its concrete type so later methods can reach named
			// switches such as Server, Databases or Scheduler. Every other method dereferences
			// m_cliSwitches, so this must have run before any of them.
			m_cliSwitches=new ManageSwitchCollection();
			return m_cliSwitches;
		}

		/// <summary>
		/// Initializes and validates options.
		/// </summary>
		/// <param name="switches">The switches.</param>
		protected override void InitializeAndValidateOptions(CliSwitchCollection switches)
		{
			// Test command input
			if (!m_cliSwitches.CommandName.IsApplied)
				throw new Exception("Command not applid");

			// Only the first element of CommandName names the command. It is lowercased, so "B",
			// "Backup" and "backup" all match the same branch; the print command also reads a
			// second element.
			string command=m_cliSwitches.CommandName.StringArray[0].ToLower();
			// Each command accepts a short and a long spelling, and the method returns after its
			// validator, so at most one validator runs. Command names with no branch here pass
			// through without checks.
			if ((command=="b")||(command=="backup"))
			{
				ValidateBackupCommand();
				return;
			}

			if ((command=="r")||(command=="restore"))
			{
				ValidateRestoreCommand();
				return;
			}

			if ((command=="tlog")||(command=="transactionlog"))
			{
				ValidateLogShippingCommand();
				return;
			}

			// The deploy-policy validator only writes messages and throws nothing, so a missing
			// policy switch does not stop the command at this stage.
			if ((command=="dbp")||(command=="deploybackuppolicy"))
				ValidateDeployPolicyCommand();
		}

		/// <summary>
		/// Extracts the arg key.
		/// </summary>
		/// <param name="arg">The arg.</param>
		/// <returns></returns>
		private string ExtractArgKey(string arg)
		{
			// Splits the lowercased argument on colons, dropping empty pieces, and returns the
			// first piece. For example "DD:05" gives "dd". An argument made only of colons leaves
			// no pieces, and indexing the empty array throws.
			string[] parts=arg.ToLower().Split(new string[] {":"}, StringSplitOptions.RemoveEmptyEntries);
			return parts[0];
		}

		/// <summary>
		/// Extract argument value
		/// </summary>
		/// <param name="arg">Argument value</param>
		/// <param name="concatenation">Flag to indicates the concatenation</param>
		private string ExtractArgValue(string arg, bool concatenation = false)
		{
			// Returns the second colon-separated piece of the lowercased argument, so "day:05"
			// gives "05". Anything after a second colon is dropped: "l:C:\Bak" gives "c". An
			// argument with nothing after its key, such as "day:", throws when reading the second
			// piece.
			string[] parts=arg.ToLower().Split(new string[] {":"}, StringSplitOptions.RemoveEmptyEntries);
			return parts[1];
		}

		/// <summary>
		/// Called when [process].
		/// </summary>
		protected override int Process()
		{
			// Without a command the method returns -1. Every branch below returns 0, including the
			// one for an unrecognized name, so -1 marks only a missing command.
			if (!m_cliSwitches.CommandName.IsApplied)
				// No command, no switch set.
				return -1;

			// Process command
			string command=m_cliSwitches.CommandName.StringArray[0].ToLower();

			// Executors report failures such as an unreachable controller or unknown database by
			// writing a message, not through this return value. Exceptions thrown by the parsing
			// helpers still leave this method.
			if ((command=="b")||(command=="backup"))
			{
				ExecuteBackupCommand();
				return 0;
			}

			if ((command=="r")||(command=="restore"))
			{
				ExecuteRestoreCommand();
				return 0;
			}

			// Log shipping is dispatched here under "ls" or "logshipping".
			if ((command=="ls")||(command=="logshipping"))
			{
				ExecuteLogShippingCommand();
				return 0;
			}

			if ((command=="prn")||(command=="print"))
			{
				ExecutePrintCommand();
				return 0;
			}

			if ((command=="dbp")||(command=="deploybackuppolicy"))
			{
				ExecuteDeployPolicyCommand();
				return 0;
			}

			// Command not recognized
			WriteLine(string.Format("Unrecognized command: {0}", command));
			// An unknown command is reported on the console and still returns 0.
			return 0;
		}

		/// <summary>
		/// Executes the backup command.
		/// </summary>
		private void ExecuteBackupCommand()
		{
			// One BackupCommand is filled with the settings every database shares; the loop
			// further down copies it once per database and then fills in each database's own
			// fields.
			BackupCommand command=new BackupCommand();

			// A new controller is built from the configured address. The command stops with a
			// message unless the controller reports itself connected and also answers a ping, so
			// no job is sent to an unreachable controller.
			var controller=new CentralController(ApplicationSettings.Options.ControllerAddress);
			if ((controller==null)||(!controller.Connected)||(!controller.Ping(true)))
			{
				WriteLine("Central controller dispatcher not available, initialized or started");
				// Write message and leave if controller is not online or initialized
				return;
			}

			// The Server switch is compared case-insensitively against both the instance name and
			// the SQL address of each registered agent. The first match wins, so "sql01" finds an
			// agent registered as "SQL01".
			SqlInstanceAddress registeredAgent=null;
			List<SqlInstanceAddress> regAgents=controller.GetAllRegisteredAgents();
			foreach (SqlInstanceAddress regSrv in regAgents)
			{
				if ((regSrv.InstanceName.ToLower()==m_cliSwitches.Server.StringValue.ToLower())||(regSrv.SqlAddress.ToLower()==m_cliSwitches.Server.StringValue.ToLower()))
				{
					registeredAgent=regSrv;
					break;
				}
			}

			// With no matching agent nothing is sent; the method writes a message and returns.
			if (registeredAgent==null)
			{
				WriteLine("SQL Server instance not found.");
				return;
			}

			// The server info supplies the database list used to validate the Databases switch and
			// the default backup directory used when no destination is given.
			SqlServerInfo server=controller.GetServerInfo(registeredAgent, null);
			// GetBackupType maps unknown spellings to BackupType.Undefined, and that value is
			// still placed on the command.
			command.BackupType=GetBackupType(m_cliSwitches.BackupType.StringValue);
			// Any applied Filegroups switch turns the whole backup into a file backup; each
			// database's file list is read inside the loop.
			command.BackupComponent=m_cliSwitches.Filegroups.IsApplied ? BackupComponent.Files : BackupComponent.Database;
			// Double quotes are removed from the name and description, so "\"Nightly\"" becomes
			// Nightly. The name also becomes the backup file name in ExtractDestinations, so it
			// must be usable in a path.
			command.BackupsetName=m_cliSwitches.BackupsetName.StringValue.Replace("\"", "");
			command.BackupsetDescription=m_cliSwitches.BackupsetDescription.StringValue.Replace("\"", "");

			// ExtractDestinations builds one .bak path per destination folder, or one path in the
			// server's default backup directory when no folder is given.
			List<string> destinations=ExtractDestinations(command.BackupsetName, server);
			command.Destinations=destinations.ToArray();

			List<string> mirrors=new List<string>();
			// Mirrors are copied only when the switch holds values; otherwise the command gets an
			// empty array.
			if ((m_cliSwitches.BackupMirrors.StringArray!=null)&&(m_cliSwitches.BackupMirrors.StringArray.Length>0))
				// Extract mirrors, if applied
				mirrors.AddRange(m_cliSwitches.BackupMirrors.StringArray);

			command.Destinations=destinations.ToArray();
			command.Mirrors=mirrors.ToArray();
			command.UseInit=m_cliSwitches.UseInit.BooleanValue;
			command.UseFormat=m_cliSwitches.UseFormat.BooleanValue;
			// Only transaction log backups truncate the log; full and differential backups leave
			// it alone.
			command.TruncateTransactionLog=command.BackupType==BackupType.TransactionLog;

			// CopyOnly is taken from the switch only for full and log backups; for any other type
			// the command keeps its default.
			if ((command.BackupType==BackupType.Full)||(command.BackupType==BackupType.TransactionLog))
				// Copy only avaible only for full and tlog
				command.CopyOnly=m_cliSwitches.CopyOnly.BooleanValue;

			// RetainDays is set only when the switch is given, so the command's default stays in
			// place otherwise.
			if (m_cliSwitches.RetainBackupSetDays.IsApplied)
				command.RetainDays=m_cliSwitches.RetainBackupSetDays.IntegerValue;

			command.UseSkip=m_cliSwitches.DoNotCheckBackupSet.BooleanValue;
			command.VerifyBackup=m_cliSwitches.VerifyBackupWhenFinished.BooleanValue;
			command.UseChecksum=m_cliSwitches.PerformChecksumBeforeWritingToMedia.BooleanValue;
			command.ContinueOnError=m_cliSwitches.ContinueOnError.BooleanValue;

			// The value is compared case-insensitively. "default" leaves Compression untouched;
			// "enabled" compresses; any other value, such as "disabled", turns compression off
			// explicitly.
			if (m_cliSwitches.CompressionType.StringValue.ToLower()!="default")
				// Set compression only if it's different to the default value
				command.Compression=(m_cliSwitches.CompressionType.StringValue.ToLower()=="enabled") ? BackupCompression.Compress : BackupCompression.NoCompress;

			// Encryption settings are copied only when algorithm, encryptor type and encryptor
			// name are all given. With one or two missing, none of the three is set.
			if ((m_cliSwitches.EncryptionAlghoritm.IsApplied)&&(m_cliSwitches.EncryptionType.IsApplied)&&(m_cliSwitches.EncryptorName.IsApplied))
			{
				command.EncryptionAlghoritm=GetEncryptionAlghoritm(m_cliSwitches.EncryptionAlghoritm.StringValue);
				command.EncryptorType=GetEncryptorType(m_cliSwitches.EncryptionType.StringValue);
				command.EncryptorName=m_cliSwitches.EncryptorName.StringValue;
			}

			var jobs=new List<JobInfo>();
			// Schedule and notification are parsed once here and carried into every per-database
			// job through Copy, so all databases share the same timing and recipients.
			var parentJob=new JobInfo() { InstanceAddress=registeredAgent, Command=command, Schedule=ExtractScheduleInfo(), Notification=ExtractNotificationInfo()};
			
			// Each database gets its own result of parentJob.Copy(); its Command is cast back to
			// BackupCommand so the database and file list can be set for that job alone.
			foreach (string database in m_cliSwitches.Databases.StringArray)
			{
				JobInfo job=parentJob.Copy();
				var databaseCommand=job.Command as BackupCommand;

				// Database names are matched case-insensitively. A missing database ends the whole
				// command: ProcessCommand is never reached, so jobs already built for earlier
				// databases are not sent either.
				var currDatabase=server.Databases.Where(item => item.Name.ToLower()==database.ToLower()).FirstOrDefault();
				if (currDatabase==null)
				{
					WriteLine(String.Format("Inaccessible or missing database {0}", database));
					return;
				}

				databaseCommand.Database=currDatabase;

				// The Filegroups entry for a database is the first one whose text contains the
				// database name. For "Sales:[PRIMARY,FG2]", splitting on the colon gives
				// "[PRIMARY,FG2]", and splitting that on brackets and commas gives PRIMARY and
				// FG2. A database with no entry throws, which also ends the command.
				if (m_cliSwitches.Filegroups.StringArray!=null && m_cliSwitches.Filegroups.StringArray.Length > 0)
				{
					// Handle the case of files or filegroups
					string filegrp=m_cliSwitches.Filegroups.StringArray.Where(item => item.ToLower().Contains(database.ToLower())).FirstOrDefault();
					if (filegrp==null)
						throw new Exception(string.Format("Incoplete command line, missing filegroup for database {0}", database));
					string[] arg=filegrp.Split(new string[] {":"}, StringSplitOptions.RemoveEmptyEntries);
					databaseCommand.FilesOrFilegroups=arg[1].Split(new char[]{ '[', ',', ']' }, StringSplitOptions.RemoveEmptyEntries);
				}

				// Jobs are collected rather than sent one by one, so any failure inside the loop
				// leaves the controller untouched.
				jobs.Add(job);
			}

			// Process scheduled and secheduled jobs
			ProcessCommand(controller, jobs);
		}

		/// <summary>
		/// Executes the restore command.
		/// </summary>
		private void ExecuteRestoreCommand()
		{
			// A restore always produces exactly one job for one database on one instance.
			var restoreCommand=new RestoreCommand();
			var controller=new CentralController(ApplicationSettings.Options.ControllerAddress);
			// Same gate as the backup command: the controller must be connected and answer a ping.
			if ((controller==null)||(!controller.Connected)||(!controller.Ping(true)))
			{
				WriteLine("Central controller dispatcher not available, initialized or started");
				return;
			}

			// Connect to registered SQL Server instances
			SqlInstanceAddress registeredAgent=null;
			List<SqlInstanceAddress> regAgents=controller.GetAllRegisteredAgents();
			// Same case-insensitive match against instance name or SQL address; the first
			// registered agent that matches is used.
			foreach (SqlInstanceAddress regSrv in regAgents)
			{
				if ((regSrv.InstanceName.ToLower()==m_cliSwitches.Server.StringValue.ToLower())||(regSrv.SqlAddress.ToLower()==m_cliSwitches.Server.StringValue.ToLower()))
				{
					registeredAgent=regSrv;
					break;
				}
			}

			if (registeredAgent==null)
			{
				WriteLine("SQL Server instance not found.");
				return;
			}

			// The matched agent is stored on the command as well as on the job.
			restoreCommand.InstanceAddress=registeredAgent;
			SqlServerInfo server=controller.GetServerInfo(registeredAgent, null);
			// Only the first value of the Databases switch is used for a restore; any further
			// names are ignored.
			DatabaseInfo selectedDatabase=server.Databases.Where(item => item.Name.ToLower()==m_cliSwitches.Databases.StringArray[0].ToLower()).FirstOrDefault();
			// If the database exists, the server's own spelling of its name is used and it is
			// restored over; if not, the typed name is kept and CreateNewDatabase is set so a new
			// database is made.
			restoreCommand.Database=selectedDatabase !=null ? selectedDatabase.Name : m_cliSwitches.Databases.StringArray[0];
			restoreCommand.CreateNewDatabase=selectedDatabase==null;
			restoreCommand.KillExistingConnections=m_cliSwitches.KillAllConnections.BooleanValue;
			restoreCommand.OverwriteExistingDatabase=m_cliSwitches.OverwriteExistingDatabase.BooleanValue;

			// Specific backup files take precedence; the folder scan is read only when no specific
			// files were given.
			if (m_cliSwitches.SpecificBackupFiles.IsApplied)
			{
				// Fill specific scan options
				restoreCommand.RestoreFrom=RestoreFrom.SpecificBackup;
				restoreCommand.BackupFiles=m_cliSwitches.SpecificBackupFiles.StringArray;
			}
			else if (m_cliSwitches.FolderScan.StringArray!=null && m_cliSwitches.FolderScan.StringArray.Length>0)
			{
				// Fill folder scan options
				List<FoldersScanPattern> folderScanPatterns=new List<FoldersScanPattern>();
				// FolderScan values are read in groups of three: path, file name pattern and a
				// subfolder flag. For example "D:\Bak", "*.bak", "true" becomes one pattern that
				// searches subfolders. The flag goes through Convert.ToBoolean, which accepts only
				// true or false in any case and throws otherwise.
				for (int index=0; index<m_cliSwitches.FolderScan.StringArray.Length; index+=3)
				{
					folderScanPatterns.Add(new FoldersScanPattern()
					{
						Path=m_cliSwitches.FolderScan.StringArray[index],
						FilenamePattern=m_cliSwitches.FolderScan.StringArray[index+1],
						SearchSubfolders=Convert.ToBoolean(m_cliSwitches.FolderScan.StringArray[index+2])
					});
				}

				// With several groups, all patterns go on the one restore command.
				restoreCommand.Patterns=folderScanPatterns;
			}

			// The restore type is compared case-insensitively: "latestfulldiff"/"lfd" and
			// "latestfulldifftlog"/"lfdtlog" select the two latest-chain types, and any other
			// value selects All.
			if ((m_cliSwitches.RestoreType.StringValue.ToLower()=="latestfulldiff")||(m_cliSwitches.RestoreType.StringValue.ToLower()=="lfd"))
				restoreCommand.RestoreType=PatternRestoreType.LatestFullDiff;
			else if ((m_cliSwitches.RestoreType.StringValue.ToLower()=="latestfulldifftlog")||(m_cliSwitches.RestoreType.StringValue.ToLower()=="lfdtlog"))
				restoreCommand.RestoreType=PatternRestoreType.LatestFullDiffTlog;
			else
				restoreCommand.RestoreType=PatternRestoreType.All;

			// Custom data and log folders are set only when the default-folder switch is off;
			// otherwise DataFolders keeps its default.
			if (!m_cliSwitches.UseDefaultDataFolder.BooleanValue)
			{
				// Set data and log folders, if not use default
				restoreCommand.DataFolders=new DataFolders()
				{
					DataFolder=m_cliSwitches.DataFilesFolder.StringValue,
					LogFolder=m_cliSwitches.LogFilesFolder.StringValue
				};
			}

			var jobs=new List<JobInfo>();
			// The single job carries the shared schedule and notification, so a restore can be
			// scheduled like a backup.
			jobs.Add(new JobInfo(){ InstanceAddress=registeredAgent, Command=restoreCommand, Schedule=ExtractScheduleInfo(), Notification=ExtractNotificationInfo()});

			// Process Scheduled job or execute inmediatly
			ProcessCommand(controller, jobs);
		}

		/// <summary>
		/// Executes the log shipping command.
		/// </summary>
		private void ExecuteLogShippingCommand()
		{
			// Both schedulers are required before any controller work: the backup side and the
			// restore side of log shipping each run on their own schedule.
			if ((!m_cliSwitches.BackupScheduler.IsApplied)||(!m_cliSwitches.RestoreScheduler.IsApplied))
			{
				WriteLine("Backup/Restore schedulers are not set.");
				return;
			}

			var jobs=new List<JobInfo>();
			var controller=new CentralController(ApplicationSettings.Options.ControllerAddress);
			if ((controller==null)||(!controller.Connected)||(!controller.Ping(true)))
			{
				WriteLine("Central controller dispatcher not available, initialized or started");
				return;
			}

			// Extract log shipping options
			LogShippingBackupCommand source=LogShippingSource();
			if (source==null)
			{
				WriteLine("LogShipping backup command not set.");
				return;
			}

			// LogShippingDestination follows the same pattern: null for an unavailable controller,
			// an exception for a missing instance.
			LogShippingRestoreCommand destination=LogShippingDestination();
			if (destination==null)
			{
				WriteLine("LogShipping restore command not set.");
				return;
			}

			// The restore side is pointed at the source server and database and at the same
			// network location, so it reads the files the backup side writes.
			destination.SourceServer=source.Server;
			destination.SourceDatabase=source.Database;

			destination.NetworkLocation=source.NetworkLocation;

			// With InitDest, a full backup and a full restore are queued first so the destination
			// starts from the source's current state before log backups and restores begin.
			if (m_cliSwitches.InitDest.BooleanValue)
			{
				// Perfom full backup
				DatabaseInfo database=ExtractDatabaseInfo(source.Server, source.Database);
				// ExtractDatabaseInfo returns null both when the controller is unreachable and
				// when the database is missing, and both give this message.
				if (database==null)
				{
					WriteLine("Source database not set properly");
					return;
				}

				// One file name is built once and reused for the local backup path, the network
				// copy and the restore path, so all three refer to the same file.
				string backupFilename=VariablesProcessor.Process("%SERVER%_%DATABASE%_%BACKUPTYPE%_%DATE%_%TIME24H%", database, BackupType.Full, BackupComponent.Database);
				// The backup is written to the source's local folder and then copied from there to
				// the network share.
				var initBackup=new BackupCommand()
				{
					Database=database,
					BackupType=BackupType.Full,
					BackupComponent=BackupComponent.Database,
					BackupsetName=VariablesProcessor.Process("%DATABASE% - %BACKUPTYPE%", database, BackupType.Full, BackupComponent.Database),
					Destinations=new string[] { Path.Combine(source.LocalFolderLocation, backupFilename) },
					CopyFromLocalFolder=Path.Combine(source.LocalFolderLocation, backupFilename),
					CopyToNetworkShare=Path.Combine(source.NetworkLocation, backupFilename)
				};

				// The seeding jobs carry no schedule, so ProcessCommand runs them at once, and
				// because they come first in the list they finish before the scheduled jobs are
				// registered.
				jobs.Add(new JobInfo(){ InstanceAddress=source.Server,Command=initBackup});

				//Perfom full restore
				var initFullRestore=new RestoreCommand()
				{
					InstanceAddress=destination.Server,
					Database=destination.Database,
					KillExistingConnections=true,
					OverwriteExistingDatabase=true,
					RestoreFrom=RestoreFrom.SpecificBackup,
					BackupFiles=new string[] { Path.Combine(destination.NetworkLocation, backupFilename) },
					RestoreType=PatternRestoreType.All,
					DataFolders=destination.DataFolders,
					Recovery=RecoveryOptions.NoRecovery,
					CopyFromNetworkShares=Path.Combine(destination.NetworkLocation, backupFilename),
					CopyToLocalFolder=Path.Combine(destination.LocalFolder, backupFilename)
				};

				// The restore copies the file from the share to the destination's local folder and
				// restores it WITH NORECOVERY, leaving the database in a restoring state so later
				// log backups can still be applied. After this job the scheduled source job
				// (backup scheduler) and destination job (ExtractScheduleInfo(true), the restore
				// scheduler) are added.
				jobs.Add(new JobInfo(){ InstanceAddress=destination.Server,Command=initFullRestore});
			}

			// Add source command job
			jobs.Add(new JobInfo() { InstanceAddress=source.Server, Command=source,Schedule=ExtractScheduleInfo(), Notification=ExtractNotificationInfo()});

			// Add destination command job
			jobs.Add(new JobInfo() { InstanceAddress=destination.Server, Command=destination,Schedule=ExtractScheduleInfo(true), Notification=ExtractNotificationInfo()});

			// Process the command(s) - scheduled or inmediate execute
			ProcessCommand(controller, jobs);
		}

		/// <summary>
		/// Executes the print command.
		/// </summary>
		private void ExecutePrintCommand()
		{
			// A print command needs exactly two values, the command and what to print, for example
			// "print jobs". Any other count gives a message.
			if (m_cliSwitches.CommandName.StringArray.Length!=2)
			{
				WriteLine("Incomplete print command. ");
				return;
			}

			// "j", "job" and "jobs" print jobs; "a", "alert" and "alerts" print alerts. Any other
			// second value prints nothing and gives no message.
			if ((m_cliSwitches.CommandName.StringArray[1].ToLower()=="j")||(m_cliSwitches.CommandName.StringArray[1].ToLower()=="job")||(m_cliSwitches.CommandName.StringArray[1].ToLower()=="jobs"))
			{
				PrintJobs();
				return;
			}

			if ((m_cliSwitches.CommandName.StringArray[1].ToLower()=="a")||(m_cliSwitches.CommandName.StringArray[1].ToLower()=="alert")||(m_cliSwitches.CommandName.StringArray[1].ToLower()=="alerts"))
			{
				PrintAlerts();
				return;
			}
		}

		/// <summary>
		/// Applies a stored backup policy to the instances and databases listed in PolicySource.
		/// Each database gets a copy of the policy's backup command with its own destinations and
		/// encryptor, plus the policy's schedule and notification.
		/// </summary>
		private void ExecuteDeployPolicyCommand()
		{
			var controller=new CentralController(ApplicationSettings.Options.ControllerAddress);
			if ((controller==null)||(!controller.Connected)||(!controller.Ping(true)))
			{
				WriteLine("Central controller dispatcher not available, initialized or started");
				return;
			}

			List<SqlInstanceAddress> agents=controller.GetAllRegisteredAgents();
			// A null agent list is treated as agents not started. An empty list passes this check,
			// and then every source fails to match below.
			if (agents==null)
			{
				WriteLine("Agents are not initialized/started");
				return;
			}

			// With no policy list the method returns without a message.
			List<BackupPolicy> policies=controller.GetPolicies();
			if (policies==null)
			{
				// No policy available
				return;
			}

			// Policy names are matched case-insensitively.
			BackupPolicy policy=policies.Where(item => item.Name.ToLower()==m_cliSwitches.PolicyName.StringValue.ToLower()).FirstOrDefault();
			if (policy==null)
			{
				WriteLine(string.Format("Unrecognized policy name {0}", m_cliSwitches.PolicyName.StringValue));
				return;
			}

			// Each source entry has the form instance:db1,db2. For "SQL01:Sales,HR" the instance
			// is SQL01 and the databases are Sales and HR.
			string[] sources=m_cliSwitches.PolicySource.StringArray;
			var jobs=new List<JobInfo>();
			foreach (string source in sources)
			{
				string[] sourceParts=source.Split(new string[] {":"}, StringSplitOptions.RemoveEmptyEntries);
				string[] sourceDatabases=sourceParts[1].Split(new string[] {","}, StringSplitOptions.RemoveEmptyEntries);

				// Unlike the other commands, instance names here are matched exactly and
				// case-sensitively, and the SQL address is not tried. An unknown instance stops
				// the loop over sources, but jobs already built for earlier sources are still sent
				// below.
				SqlInstanceAddress agent=agents.Where(item => item.InstanceName==sourceParts[0]).FirstOrDefault();
				if (agent==null)
				{
					WriteLine(string.Format("Sql server instance {0} not recognized", sourceParts[0]));
					break;
				}

				SqlServerInfo server=controller.GetServerInfo(agent, null);
				foreach (string database in sourceDatabases)
				{
					// Database names are also matched exactly. An unknown database stops only the
					// current instance's database list; later sources are still processed.
					DatabaseInfo currDatabase=server.Databases.Where(item => item.Name==database).FirstOrDefault();
					if (currDatabase==null)
					{
						WriteLine(string.Format("Database {0} not recognized", database));
						break;
					}

					// The policy's command is copied before per-database fields are set.
					// Destinations come from the BackupDestinations rows that mention this
					// instance, and the encryptor name from the PolicyEncryptor row that does.
					var backupCommand=BackupCommand.Copy(policy.Command);
					backupCommand.Database=currDatabase;
					backupCommand.Destinations=ExtractDestinationsPerServer(backupCommand.BackupsetName, agent.InstanceName).ToArray();
					// Encryption algorithm and encryptor type are taken directly from the policy's
					// command.
					backupCommand.EncryptionAlghoritm=policy.Command.EncryptionAlghoritm;
					backupCommand.EncryptorType=policy.Command.EncryptorType;
					backupCommand.EncryptorName=ExtractEncryptorPerServer(backupCommand.BackupsetName, agent.InstanceName);
					// The job is addressed to the database's own Address rather than the matched
					// agent, and it takes its schedule and notification from the policy, not from
					// the command line.
					var job=new JobInfo() { InstanceAddress=currDatabase.Address, Command=backupCommand, Schedule=policy.Schedule, Notification=policy.Notification};
					jobs.Add(job);
				}
			}

			// Process/Schedule policy
			ProcessCommand(controller, jobs);
		}

		/// <summary>
		/// Prints the jobs.
		/// </summary>
		private void PrintJobs()
		{
			// Printing also needs a connected controller that answers a ping.
			var controller=new CentralController(ApplicationSettings.Options.ControllerAddress);
			if ((controller==null)||(!controller.Connected)||(!controller.Ping(true)))
			{
				WriteLine("Central controller dispatcher not available, initialized or started");
				return;
			}

			// The total count line is printed even when there are no jobs; with zero jobs the
			// method stops before drawing the table.
			List<JobInfo> jobs=controller.GetJobs();
			WriteLine(string.Format("\n\nRunning scheduler jobs [total number: {0}]:", jobs.Count));
			if (jobs.Count==0)
				return;

			int? numberOfElements=null;
			if (m_cliSwitches.Filter.IsApplied)
			{
				try
				{
					// A bad element count is logged and ignored, and the table falls back to
					// printing everything. A missing count leaves it null.
					if (m_cliSwitches.Filter.StringArray.Any(item => (item.StartsWith("netp:"))||(item.StartsWith("numeletoprint:"))))
						numberOfElements=ExtractIntegerArgumentValue(m_cliSwitches.Filter.StringArray, new string[] {"netp:", "numeletoprint:"}, CliStrings.PrinterOptions);
					// A count of zero or less stops with a message and prints no table.
					if ((numberOfElements.HasValue)&&(numberOfElements.Value<1))
					{
						WriteLine("Minimum number of elements to print is one.");
						return;
					}
				}
				catch (Exception ex)
				{
					Logger.Exception(ex);
				}
			}

			// With no count given, or one that failed to parse, all jobs are kept.
			numberOfElements=numberOfElements.HasValue ? numberOfElements.Value : jobs.Count;

			// Reverse, take, reverse keeps the last N jobs in their original order. For jobs A, B,
			// C, D and a count of 2, the first reverse gives D, C, B, A, Take gives D, C, and the
			// second reverse gives C, D.
			jobs.Reverse();
			jobs=jobs.Take(numberOfElements.Value).ToList();
			jobs.Reverse();

			PrintJobsTable(jobs);
		}

		/// <summary>
		/// Prints the jobs table.
		/// </summary>
		/// <param name="jobs">The jobs.</param>
		private void PrintJobsTable(List<JobInfo> jobs)
		{
			// Each column is as wide as its longest value or its heading, whichever is larger. For
			// actions "Backup" and "Restore", 7 beats the 6 of "Action", so the column is 7 wide.
			// Max throws on an empty list, which is why PrintJobs returns before calling this with
			// zero jobs.
			int maxActionChars=jobs.Max(item => item.Command.Action.Length) > "Action".Length ? jobs.Max(item => item.Command.Action.Length) : "Action".Length;
			int maxSqlServerChars=jobs.Max(item => item.Command.ServerInstance.Length) > "SqlServer".Length ? jobs.Max(item => item.Command.ServerInstance.Length) : "SqlServer".Length;
			int maxDatabaseChars=jobs.Max(item => item.Command.DatabaseName.Length) > "Database".Length ? jobs.Max(item => item.Command.DatabaseName.Length) : "Database".Length;
			int maxSchedulerChars=jobs.Max(item => item.Schedule.Description.Length) > "Scheduler".Length ? jobs.Max(item => item.Schedule.Description.Length) : "Scheduler".Length;

			// The header, rows and footer all get the same widths, so the vertical bars line up
			// down the table.
			WriteLine(ExtractJobsTableHeader(maxActionChars, maxSqlServerChars, maxDatabaseChars, maxSchedulerChars));
			foreach (JobInfo jobInfo in jobs)
			{
				WriteLine(ExtractJobsTableRow(jobInfo, maxActionChars, maxSqlServerChars, maxDatabaseChars, maxSchedulerChars));
			}
			WriteLine(ExtractJobsTableFooter(maxActionChars, maxSqlServerChars, maxDatabaseChars, maxSchedulerChars));
		}

		/// <summary>
		/// Extracts the destinations.
		/// </summary>
		/// <param name="backupSetName">Name of the backup set.</param>
		/// <param name="server">The server.</param>
		/// <returns></returns>
		private List<string> ExtractDestinations(string backupSetName, SqlServerInfo server)
		{
			// Every destination is a folder joined with the backup set name plus ".bak". With no
			// BackupDestinations, the server's default directory is used: "D:\Backup" and
			// "Nightly" give "D:\Backup\Nightly.bak".
			List<string> destinations=new List<string>();

			if ((m_cliSwitches.BackupDestinations.StringArray==null)||(m_cliSwitches.BackupDestinations.StringArray.Length==0))
				destinations.Add(Path.Combine(server.DefaultBackupDirectory, backupSetName + ".bak"));
			else if ((m_cliSwitches.BackupDestinations.StringArray!=null)||(m_cliSwitches.BackupDestinations.StringArray.Length>0))
				foreach (string destination in m_cliSwitches.BackupDestinations.StringArray)
				{
					// With several folders one path is added per folder, and they all become
					// destinations of the same backup.
					destinations.Add(Path.Combine(destination, backupSetName + ".bak"));
				}

			return destinations;
		}

		/// <summary>
		/// Extracts the destinations per server.
		/// </summary>
		/// <param name="backupSetName">Name of the backup set.</param>
		/// <param name="serverName">Name of the SQL Server.</param>
		/// <returns></returns>
		private List<string> ExtractDestinationsPerServer(string backupSetName, string serverName)
		{
			// Returns an empty list when no row mentions the server, so that database's backup
			// gets no destinations.
			List<string> destinations=new List<string>();

			// Rows have the form instance:folder. A row is used when its text contains the
			// instance name anywhere, case-sensitively, and several matching rows give several
			// destinations. For "SQL01:\\nas\bak" and set "Nightly", the text after the first
			// colon gives "\\nas\bak\Nightly.bak".
			foreach (string destinationRow in m_cliSwitches.BackupDestinations.StringArray)
			{
				if (destinationRow.Contains(serverName))
				{
					string[] parts=destinationRow.Split(new string[] {":"}, StringSplitOptions.RemoveEmptyEntries);
					destinations.Add(Path.Combine(parts[1], backupSetName + ".bak"));
				}
			}

			return destinations;
		}

		/// <summary>
		/// Extracts the encryptor per server.
		/// </summary>
		/// <param name="backupSetName">Name of the backup set.</param>
		/// <param name="serverName">Name of the SQL Server.</param>
		/// <returns></returns>
		private string ExtractEncryptorPerServer(string backupSetName, string serverName)
		{
			// The first PolicyEncryptor row whose text contains the instance name supplies the
			// text after its first colon. With no matching row, null is returned.
			foreach (string encryptorRow in m_cliSwitches.PolicyEncryptor.StringArray)
			{
				if (encryptorRow.Contains(serverName))
				{
					string[] parts=encryptorRow.Split(new string[] {":"}, StringSplitOptions.RemoveEmptyEntries);
					return parts[1];
				}
			}

			return null;
		}

		/// <summary>
		/// Extracts the jobs table header.
		/// </summary>
		/// <param name="maxActionChars">The max action chars.</param>
		/// <param name="maxSqlServerChars">The max SQL server chars.</param>
		/// <param name="maxDatabaseChars">The max database chars.</param>
		/// <param name="maxSchedulerChars">The max scheduler chars.</param>
		/// <returns></returns>
		private string ExtractJobsTableHeader(int maxActionChars, int maxSqlServerChars, int maxDatabaseChars, int maxSchedulerChars)
		{
			StringBuilder sbHeader=new StringBuilder();
			// The ruler length is the column widths plus 13: 2 for the opening "| ", 3 for each of
			// the three inner " | " separators and 2 for the closing " |" before the trailing
			// space. With widths 7, 9, 8 and 9 the ruler is 46 dashes.
			sbHeader.Append('-', maxActionChars+maxSqlServerChars+maxDatabaseChars+maxSchedulerChars+13);
			sbHeader.Append("\n");

			sbHeader.Append("| ");
			sbHeader.Append("Action");
			// Padding is width minus heading length; the caller's Max against the heading keeps
			// this from going negative.
			sbHeader.Append(' ', maxActionChars-"Action".Length);
			sbHeader.Append(" | ");

			sbHeader.Append("SqlServer");
			sbHeader.Append(' ', maxSqlServerChars-"SqlServer".Length);
			sbHeader.Append(" | ");

			sbHeader.Append("Database");
			sbHeader.Append(' ', maxDatabaseChars-"Database".Length);
			sbHeader.Append(" | ");

			sbHeader.Append("Scheduler");
			sbHeader.Append(' ', maxSchedulerChars-"Scheduler".Length);
			sbHeader.Append(" | ");
			sbHeader.Append("\n");

			sbHeader.Append('-', maxActionChars+maxSqlServerChars+maxDatabaseChars+maxSchedulerChars+13);

			return sbHeader.ToString();
		}

		/// <summary>
		/// Extracts the jobs table row.
		/// </summary>
		/// <param name="jobInfo">The job info.</param>
		/// <param name="maxActionChars">The max action chars.</param>
		/// <param name="maxSqlServerChars">The max SQL server chars.</param>
		/// <param name="maxDatabaseChars">The max database chars.</param>
		/// <param name="maxSchedulerChars">The max scheduler chars.</param>
		/// <returns></returns>
		private string ExtractJobsTableRow(JobInfo jobInfo, int maxActionChars, int maxSqlServerChars, int maxDatabaseChars, int maxSchedulerChars)
		{
			StringBuilder sbRow=new StringBuilder();

			sbRow.Append("| ");
			sbRow.Append(jobInfo.Command.Action);
			// Padding is width minus value length, never negative because each width was computed
			// from these same values.
			sbRow.Append(' ', maxActionChars-jobInfo.Command.Action.Length);
			sbRow.Append(" | ");

			sbRow.Append(jobInfo.Command.ServerInstance);
			sbRow.Append(' ', maxSqlServerChars-jobInfo.Command.ServerInstance.Length);
			sbRow.Append(" | ");

			sbRow.Append(jobInfo.Command.DatabaseName);
			sbRow.Append(' ', maxDatabaseChars-jobInfo.Command.DatabaseName.Length);
			sbRow.Append(" | ");

			sbRow.Append(jobInfo.Schedule.Description);
			sbRow.Append(' ', maxSchedulerChars-jobInfo.Schedule.Description.Length);
			// A row ends with " | " and no newline, since WriteLine ends the line.
			sbRow.Append(" | ");

			return sbRow.ToString();
		}

		/// <summary>
		/// Extracts the jobs table footer.
		/// </summary>
		/// <param name="maxActionChars">The max action chars.</param>
		/// <param name="maxSqlServerChars">The max SQL server chars.</param>
		/// <param name="maxDatabaseChars">The max database chars.</param>
		/// <param name="maxSchedulerChars">The max scheduler chars.</param>
		/// <returns></returns>
		private string ExtractJobsTableFooter(int maxActionChars, int maxSqlServerChars, int maxDatabaseChars, int maxSchedulerChars)
		{
			StringBuilder sbFooter=new StringBuilder();
			// The footer is the same ruler as the header, so the table is closed at the same
			// width.
			sbFooter.Append('-', maxActionChars+maxSqlServerChars+maxDatabaseChars+maxSchedulerChars+13);
			return sbFooter.ToString();
		}

		/// <summary>
		/// Prints the alerts.
		/// </summary>
		private void PrintAlerts()
		{
			var controller=new CentralController(ApplicationSettings.Options.ControllerAddress);
			if ((controller==null)||(!controller.Connected)||(!controller.Ping(true)))
			{
				WriteLine("Central controller dispatcher not available, initialized or started");
				return;
			}

			// The filter starts with its defaults; LastNDays is changed only when a filter switch
			// is given and parses.
			AlertFilter alertFilter=new AlertFilter();

			int? numberOfElements=null;
			if (m_cliSwitches.Filter.IsApplied)
			{
				// An applied filter switch with no values is rejected rather than treated as no
				// filter.
				if (m_cliSwitches.Filter.StringArray.Length==0)
				{
					WriteLine("Filter set is empty.");
					return;
				}
			
				string[] arguments=m_cliSwitches.Filter.StringArray;
				try
				{
					// A value that fails to parse is logged below and the filter keeps its default
					// LastNDays.
					int lastNDays=ExtractIntegerArgumentValue(arguments, new string[] {"lnd:", "lastndays:"}, CliStrings.PrinterOptions);
					// Alerts are limited to the last N days, where N must be at least one. A
					// missing argument gives 0, which keeps the alerts of every day.
					if ((lastNDays<1)&&(arguments.Any(item => (item.StartsWith("lnd:"))||(item.StartsWith("lastndays:")))))
					{
						WriteLine("Minimum value for last number of days argument is one day.");
						return;
					}
					// Zero, which is what a missing argument gives, is stored too and keeps alerts
					// of every day.
					alertFilter.LastNDays=lastNDays;
				}
				catch (Exception ex)
				{
					Logger.Exception(ex);
				}
				
				try
				{
					// A missing count leaves numberOfElements null, so every alert is printed.
					if (arguments.Any(item => (item.StartsWith("netp:"))||(item.StartsWith("numeletoprint:"))))
						numberOfElements=ExtractIntegerArgumentValue(arguments, new string[] {"netp:", "numeletoprint:"}, CliStrings.PrinterOptions);
					// Zero or a negative count stops with a message. A parse failure is logged and
					// leaves the count null, so every alert is printed.
					if ((numberOfElements.HasValue)&&(numberOfElements.Value<1))
					{
						WriteLine("Minimum number of elements to print is one.");
						return;
					}
				}
				catch (Exception ex)
				{
					Logger.Exception(ex);
				}
			}

			// The controller applies the day filter; the count filter is applied here to the
			// returned list.
			List<Alert> alerts=controller.GetAlerts(alertFilter);
			numberOfElements=numberOfElements.HasValue ? numberOfElements.Value : alerts.Count;

			// The total is the number of alerts returned, before the count limit. With zero alerts
			// nothing more is printed.
			WriteLine(string.Format("\n\nAlerts [total number: {0}]:", alerts.Count));
			if (alerts.Count==0)
				return;

			// Same reverse, take, reverse step as for jobs: the last N alerts are kept in their
			// original order.
			alerts.Reverse();
			alerts=alerts.Take(numberOfElements.Value).ToList();
			alerts.Reverse();

			PrintAlertsTable(alerts);
		}

		/// <summary>
		/// Prints the alerts table.
		/// </summary>
		/// <param name="alerts">The alerts.</param>
		private void PrintAlertsTable(List<Alert> alerts)
		{
			// The status column is sized from the printed labels, not the enum values, so "IN
			// PROGRESS" makes it 11 wide against the 6 of "Status". Max again needs a non-empty
			// list, which PrintAlerts guarantees.
			int maxStatusChar=alerts.Max(item => PrintAlertStatus(item.Status).Length) > "Status".Length ? alerts.Max(item => PrintAlertStatus(item.Status).Length) : "Status".Length;
			int maxActionChar=alerts.Max(item => item.Action.Length) > "Action".Length ? alerts.Max(item => item.Action.Length) : "Action".Length;
			int maxDatabaseChar=alerts.Max(item => item.Database.Length) > "Database".Length ? alerts.Max(item => item.Database.Length) : "Database".Length;
			int maxSqlServerChar=alerts.Max(item => item.ServerInstance.Length) > "SqlServer".Length ? alerts.Max(item => item.ServerInstance.Length) : "SqlServer".Length;
			// The message width uses the raw message. The row replaces each CRLF pair with one
			// space, so a printed message is never longer than this width.
			int maxMessageChar=alerts.Max(item => item.Message.Length) > "Message".Length ? alerts.Max(item => item.Message.Length) : "Message".Length;

			WriteLine(ExtractAlertsTableHeader(maxStatusChar, maxActionChar, maxDatabaseChar, maxSqlServerChar, maxMessageChar));
			foreach (Alert alert in alerts)
			{
				WriteLine(ExtractAlertsTableRow(alert, maxStatusChar, maxActionChar, maxDatabaseChar, maxSqlServerChar, maxMessageChar));
			}
			WriteLine(ExtractAlertsTableFooter(maxStatusChar, maxActionChar, maxDatabaseChar, maxSqlServerChar, maxMessageChar));
		}

		/// <summary>
		/// Extracts the alerts table header.
		/// </summary>
		/// <param name="maxStatusChar">The max status char.</param>
		/// <param name="maxActionChar">The max action char.</param>
		/// <param name="maxDatabaseChars">The max database chars.</param>
		/// <param name="maxSqlServerChars">The max SQL server chars.</param>
		/// <param name="maxMessageChars">The max message chars.</param>
		/// <returns></returns>
		private string ExtractAlertsTableHeader(int maxStatusChar, int maxActionChar, int maxDatabaseChars, int maxSqlServerChars, int maxMessageChars)
		{
			StringBuilder sbHeader=new StringBuilder();
			// The ruler is the five widths plus 16: 2 for the opening "| ", 3 for each of four
			// inner separators and 2 for the closing " |".
			sbHeader.Append('-', maxStatusChar+maxActionChar+maxDatabaseChars+maxSqlServerChars+maxMessageChars+16);
			sbHeader.Append("\n");

			sbHeader.Append("| ");
			sbHeader.Append("Status");
			sbHeader.Append(' ', maxStatusChar-"Status".Length);
			sbHeader.Append(" | ");

			sbHeader.Append("Action");
			sbHeader.Append(' ', maxActionChar-"Action".Length);
			sbHeader.Append(" | ");

			sbHeader.Append("Database");
			sbHeader.Append(' ', maxDatabaseChars-"Database".Length);
			sbHeader.Append(" | ");

			sbHeader.Append("SqlServer");
			sbHeader.Append(' ', maxSqlServerChars-"SqlServer".Length);
			sbHeader.Append(" | ");

			sbHeader.Append("Message");
			sbHeader.Append(' ', maxMessageChars-"Message".Length);
			sbHeader.Append(" | ");
			sbHeader.Append("\n");

			sbHeader.Append('-', maxStatusChar+maxActionChar+maxDatabaseChars+maxSqlServerChars+maxMessageChars+16);

			return sbHeader.ToString();
		}

		/// <summary>
		/// Extracts the alerts table row.
		/// </summary>
		/// <param name="alert">The alert.</param>
		/// <param name="maxStatusChar">The max status char.</param>
		/// <param name="maxActionChar">The max action char.</param>
		/// <param name="maxDatabaseChars">The max database chars.</param>
		/// <param name="maxSqlServerChars">The max SQL server chars.</param>
		/// <param name="maxMessageChars">The max message chars.</param>
		/// <returns></returns>
		private string ExtractAlertsTableRow(Alert alert, int maxStatusChar, int maxActionChar, int maxDatabaseChars, int maxSqlServerChars, int maxMessageChars)
		{
			StringBuilder sbRow=new StringBuilder();
			// The status label is computed once so its length for the padding matches the text
			// appended.
			string status=PrintAlertStatus(alert.Status);
			sbRow.Append("| ");
			sbRow.Append(status);
			sbRow.Append(' ', maxStatusChar-status.Length);
			sbRow.Append(" | ");

			sbRow.Append(alert.Action);
			sbRow.Append(' ', maxActionChar-alert.Action.Length);
			sbRow.Append(" | ");

			sbRow.Append(alert.Database);
			sbRow.Append(' ', maxDatabaseChars-alert.Database.Length);
			sbRow.Append(" | ");

			sbRow.Append(alert.ServerInstance);
			sbRow.Append(' ', maxSqlServerChars-alert.ServerInstance.Length);
			sbRow.Append(" | ");

			// Line breaks would split a row across console lines, so each CRLF becomes a space
			// before padding.
			string message=alert.Message.Replace("\r\n"," ");
			sbRow.Append(message);
			sbRow.Append(' ', maxMessageChars-message.Length);
			sbRow.Append(" | ");

			return sbRow.ToString();
		}

		/// <summary>
		/// Extracts the alerts table footer.
		/// </summary>
		/// <param name="maxStatusChar">The max status char.</param>
		/// <param name="maxActionChar">The max action char.</param>
		/// <param name="maxDatabaseChars">The max database chars.</param>
		/// <param name="maxSqlServerChars">The max SQL server chars.</param>
		/// <param name="maxMessageChars">The max message chars.</param>
		/// <returns></returns>
		private string ExtractAlertsTableFooter(int maxStatusChar, int maxActionChar, int maxDatabaseChars, int maxSqlServerChars, int maxMessageChars)
		{
			StringBuilder sbFooter=new StringBuilder();
			// Same ruler as the alerts header.
			sbFooter.Append('-', maxStatusChar+maxActionChar+maxDatabaseChars+maxSqlServerChars+maxMessageChars+16);
			return sbFooter.ToString();
		}

		/// <summary>
		/// Prints the alert status.
		/// </summary>
		/// <param name="alertStatus">The alert status.</param>
		/// <returns></returns>
		private string PrintAlertStatus(AlertStatus alertStatus)
		{
			// Failure, InProgress and Success get labels; any other status prints as "UNKNOWN".
			if (alertStatus==AlertStatus.Failure)
				return "FAIL";
			if (alertStatus==AlertStatus.InProgress)
				return "IN PROGRESS";
			if (alertStatus==AlertStatus.Success)
				return "SUCCESS";

			return "UNKNOWN";
		}

		/// <summary>
		/// Reads the source side from LogShippingSource values: s/server and db/database through
		/// ExtractStringArgumentValue, and l/local and nl/netlocation through ExtractPath so path
		/// case and colons are kept. A missing argument throws with the log shipping options title.
		/// </summary>
		private LogShippingBackupCommand LogShippingSource()
		{
			string[] sourceArgs=m_cliSwitches.LogShippingSource.StringArray;
			string serverArg=ExtractStringArgumentValue(sourceArgs, new string[] {"s:", "server:"}, CliStrings.LogShippingOptions);
			string databaseArg=ExtractStringArgumentValue(sourceArgs, new string[] {"db:", "database:"}, CliStrings.LogShippingOptions);
			string localArg=ExtractPath(sourceArgs, new string[] {"l:", "local:"}, CliStrings.LogShippingOptions);
			string networkArg=ExtractPath(sourceArgs, new string[] {"nl:", "netlocation:"}, CliStrings.LogShippingOptions);

			var controller=new CentralController(ApplicationSettings.Options.ControllerAddress);
			// A null return here reaches the caller as "backup command not set".
			if ((controller==null)||(!controller.Connected)||(!controller.Ping(true)))
			{
				WriteLine("Central controller dispatcher not available, initialized or started");
				return null;
			}

			SqlInstanceAddress registeredAgent=null;
			List<SqlInstanceAddress> regAgents=controller.GetAllRegisteredAgents();
			foreach (SqlInstanceAddress regSrv in regAgents)
			{
				// Same case-insensitive match on instance name or SQL address as the other
				// commands, but a missing instance throws instead of writing a message.
				if ((regSrv.InstanceName.ToLower()==serverArg.ToLower())||(regSrv.SqlAddress.ToLower()==serverArg.ToLower()))
				{
					registeredAgent=regSrv;
					break;
				}
			}

			if (registeredAgent==null)
				throw new Exception("SQL Server instance not found.");

			SqlServerInfo server=controller.GetServerInfo(registeredAgent, null);
			// The source database must already exist; a missing one throws.
			DatabaseInfo database=server.Databases.Where(item => item.Name.ToLower()==databaseArg.ToLower()).FirstOrDefault();
			if (database==null)
				throw new Exception("Source database not found.");

			// The server's own spelling of the database name is used.
			return new LogShippingBackupCommand()
			{
				 Server=registeredAgent,
				 Database=database.Name,
				 LocalFolderLocation=localArg,
				 NetworkLocation=networkArg
			};
		}

		/// <summary>
		/// Reads the destination side: server, database, recovery mode, local folder and disconnect
		/// flag are required, and a missing one throws.
		/// </summary>
		private LogShippingRestoreCommand LogShippingDestination()
		{
			string[] destArgs=m_cliSwitches.LogShippingDestinations.StringArray;
			string serverArg=ExtractStringArgumentValue(destArgs, new string[] {"s:", "server:"}, CliStrings.LogShippingOptions);
			string databaseArg=ExtractStringArgumentValue(destArgs, new string[] {"db:", "database:"}, CliStrings.LogShippingOptions);
			string recoveryModelArg=ExtractStringArgumentValue(destArgs, new string[] {"rc:", "recovery:"}, CliStrings.LogShippingOptions);
			string localArg=ExtractPath(destArgs, new string[] {"l:", "local:"}, CliStrings.LogShippingOptions);
			string disconnectArg=ExtractStringArgumentValue(destArgs, new string[] {"dc:", "disconn:"}, CliStrings.LogShippingOptions);
			string datafoldersArgs=string.Empty;
			string logFilesArgs=string.Empty;
			// Data and log folder entries are read only when exactly seven destination arguments
			// are given, the five above and both folders. Otherwise both stay empty.
			if (m_cliSwitches.LogShippingDestinations.StringArray.Length==7)
			{
				datafoldersArgs=ExtractPath(destArgs, new string[] {"dff:", "datafolders:"}, CliStrings.LogShippingOptions);
				logFilesArgs=ExtractPath(destArgs, new string[] {"lff:", "logfilesfolders:"}, CliStrings.LogShippingOptions);
			}

			// A null return here reaches the caller as "restore command not set".
			var controller=new CentralController(ApplicationSettings.Options.ControllerAddress);
			if ((controller==null)||(!controller.Connected)||(!controller.Ping(true)))
			{
				WriteLine("Central controller dispatcher not available, initialized or started");
				return null;
			}

			SqlInstanceAddress registeredAgent=null;
			List<SqlInstanceAddress> regAgents=controller.GetAllRegisteredAgents();
			foreach (SqlInstanceAddress regSrv in regAgents)
			{
				// Same match rule as for the source; an unknown instance throws.
				if ((regSrv.InstanceName.ToLower()==serverArg.ToLower())||(regSrv.SqlAddress.ToLower()==serverArg.ToLower()))
				{
					registeredAgent=regSrv;
					break;
				}
			}

			if (registeredAgent==null)
				throw new Exception("SQL Server instance not found.");

			SqlServerInfo server=controller.GetServerInfo(registeredAgent, null);
			// Unlike the source, a missing destination database is allowed: the typed name is kept
			// as given.
			DatabaseInfo database=server.Databases.Where(item => item.Name.ToLower()==databaseArg.ToLower()).FirstOrDefault();
			string databaseName=database==null ? databaseArg : database.Name;
			// DisconectUsers goes through Convert.ToBoolean, so the dc value must be true or
			// false, or a FormatException follows. DataFolders stays null when both folder
			// arguments are empty, which is also the case whenever the argument count is not
			// seven.
			var destCommand=new LogShippingRestoreCommand()
			{
				Server=registeredAgent,
				Database=databaseName,
				RecoveryMode=ExtractRecoveryOptions(recoveryModelArg),
				DisconectUsers=Convert.ToBoolean(disconnectArg),
				LocalFolder=localArg,
				DataFolders=(string.IsNullOrEmpty(datafoldersArgs))&&(string.IsNullOrEmpty(logFilesArgs)) ? null : new DataFolders() { DataFolder=datafoldersArgs, LogFolder=logFilesArgs }
			};

			return destCommand;
		}

		/// <summary>
		/// Extracts the database info.
		/// </summary>
		/// <param name="sqlInstanceAddress">The SQL instance address.</param>
		/// <param name="databaseName">Name of the database.</param>
		/// <returns></returns>
		private DatabaseInfo ExtractDatabaseInfo(SqlInstanceAddress sqlInstanceAddress, string databaseName)
		{
			// Opens its own controller. Null means either the controller was unreachable or no
			// database matched the name case-insensitively.
			var controller=new CentralController(ApplicationSettings.Options.ControllerAddress);
			if ((controller==null)||(!controller.Connected)||(!controller.Ping(true)))
			{
				WriteLine("Central controller dispatcher not available, initialized or started");
				return null;
			}

			SqlServerInfo server=controller.GetServerInfo(sqlInstanceAddress, null);
			return server.Databases.Where(item => item.Name.ToLower()==databaseName.ToLower()).FirstOrDefault();
		}

		/// <summary>
		/// Extracts the recovery options.
		/// </summary>
		/// <param name="recoveryModel">The recovery model.</param>
		/// <returns></returns>
		private RecoveryOptions ExtractRecoveryOptions(string recoveryModel)
		{
			// "readonly" or "ro" in any case maps to STANDBY, which in SQL Server leaves a
			// restored database readable between log restores. Any other value maps to NoRecovery.
			if ((recoveryModel.ToLower()=="readonly")||(recoveryModel.ToLower()=="ro"))
				return RecoveryOptions.STANDBY;

			return RecoveryOptions.NoRecovery;
		}

		/// <summary>
		/// Schedules the jobs.
		/// </summary>
		/// <param name="controller">The controller.</param>
		/// <param name="jobs">The jobs.</param>
		private void ProcessCommand(CentralController controller, List<JobInfo> jobs)
		{
			// Jobs are handled one after another in list order, so seeding jobs placed first run
			// before later jobs are scheduled.
			foreach (JobInfo job in jobs)
			{
				// A job with a schedule is only registered with the controller; a job without one
				// is executed at once.
				if (job.Schedule!=null)
				{
					controller.ScheduleJobs(job);
					WriteLine(string.Format("Command [Action:{0} | SQLServer:{1} | Database:{2}]: Scheduled successfully", job.Command.Action, job.InstanceAddress.InstanceName, job.Command.DatabaseName));
				}
				else
					ExecuteCommand(controller, job);
			}
		}

		/// <summary>
		/// Executes the command.
		/// </summary>
		/// <param name="controller">The controller.</param>
		/// <param name="job">The job.</param>
		private void ExecuteCommand(CentralController controller, JobInfo job)
		{
			// The controller returns an OperationStatus; on failure its ErrorMessage is printed
			// along with the action, instance and database, and the next job still runs.
			OperationStatus result=controller.ExecuteCommand(job);
			if (!result.Succeded)
			{
				WriteLine(string.Format("Command [Action:{0} | SQLServer:{1} | Database:{2}]: Error: {3}", job.Command.Action, job.InstanceAddress.InstanceName, job.Command.DatabaseName, result.ErrorMessage));
				return;
			}

			WriteLine(string.Format("Command [Action:{0} | SQLServer:{1} | Database:{2}]: Executed successfully", job.Command.Action, job.InstanceAddress.InstanceName, job.Command.DatabaseName));
		}

		/// <summary>
		/// Extracts the type of the backup.
		/// </summary>
		/// <param name="backupType">Type of the backup.</param>
		/// <returns></returns>
		private BackupType GetBackupType(string backupType)
		{
			// Spellings are compared case-insensitively; anything other than full/f,
			// differential/diff or transactionlog/tlog leaves Undefined.
			BackupType type=BackupType.Undefined;
			switch (backupType.ToLower())
			{
				case "full":
				case "f":
					type=BackupType.Full;
					break;
				case "differential":
				case "diff":
					type=BackupType.Differential;
					break;
				case "transactionlog":
				case "tlog":
					type=BackupType.TransactionLog;
					break;
			}

			return type;
		}

		/// <summary>
		/// Gets the type of the encryption alghoritm.
		/// </summary>
		/// <param name="encAlgh">The enc algh.</param>
		/// <returns></returns>
		private EncryptionAlghoritm GetEncryptionAlghoritm(string encAlgh)
		{
			// Comparison is case-insensitive: aes128, aes192 and aes256 map to the AES options,
			// and any other value maps to TripleDes3Key.
			if (encAlgh.ToLower()=="aes128")
				return EncryptionAlghoritm.Aes128;
			else if (encAlgh.ToLower()=="aes192")
				return EncryptionAlghoritm.Aes192;
			else if (encAlgh.ToLower()=="aes256")
				return EncryptionAlghoritm.Aes256;
			else 
				return EncryptionAlghoritm.TripleDes3Key;
		}

        /// <summary>
        /// Gets the type of the encryptor.
        /// </summary>
        /// <param name="encryptorType">Type of the encryptor.</param>
        /// <returns></returns>
        private EncryptorType GetEncryptorType(string encryptorType)
		{
		    // Both sides are lowercased, so "SERVERCERTIFICATE" matches; any other value maps to
		    // Asymmetric.
		    if (encryptorType.ToLower() == "ServerCertificate".ToLower())
                return EncryptorType.ServerCertificate;

		    return EncryptorType.Asymmetric;
		}

		/// <summary>
		/// Validates the backup command.
		/// </summary>
		private void ValidateBackupCommand()
		{
			// These exceptions leave InitializeAndValidateOptions before Process runs.
			if (!m_cliSwitches.Server.IsApplied)
				throw new Exception("Backup command: Server not applied");

			if (!m_cliSwitches.Databases.IsApplied)
				throw new Exception("Backup command: Database not applied");
		}

		/// <summary>
		/// Validates the restore command.
		/// </summary>
		private void ValidateRestoreCommand()
		{
			if (!m_cliSwitches.Server.IsApplied)
				throw new Exception("Restore command: Server not applied");

			if (!m_cliSwitches.Databases.IsApplied)
				throw new Exception("Restore command: Database not applied");
			
			// A restore needs a source: either a folder scan or specific backup files.
			if ((!m_cliSwitches.FolderScan.IsApplied)&&(!m_cliSwitches.SpecificBackupFiles.IsApplied))
				throw new Exception("Restore command: RestoreFrom (Folder scan|Specific backup) not applied");
		}

		/// <summary>
		/// Validates the log shipping command.
		/// </summary>
		private void ValidateLogShippingCommand()
		{
		}

		/// <summary>
		/// Validates the deploy policy command.
		/// </summary>
		private void ValidateDeployPolicyCommand()
		{
			// Checks stop at the first missing switch, which is reported by a message only.
			if (!m_cliSwitches.PolicyName.IsApplied)
			{
				WriteLine("Policy name is not set");
				return;
			}
			if (!m_cliSwitches.PolicySource.IsApplied)
			{
				WriteLine("Policy source is not set");
				return;
			}
			if (!m_cliSwitches.BackupDestinations.IsApplied)
			{
				WriteLine("Destinations are not set");
				return;
			}
			if (!m_cliSwitches.PolicyEncryptor.IsApplied)
				WriteLine("Policy encryptors are not set");
		}

		/// <summary>
		/// Returns null when no scheduler switch is applied or when the first value names no known
		/// kind; ProcessCommand then runs the job at once.
		/// </summary>
		private ScheduleInfo ExtractScheduleInfo(bool restoreSchedule=false)
		{
			// When several scheduler switches are applied, BackupScheduler wins over
			// RestoreScheduler, which wins over Scheduler. The restore job of log shipping passes
			// restoreSchedule, so BackupScheduler is skipped for it.
			if ((m_cliSwitches.Scheduler.IsApplied)||(m_cliSwitches.BackupScheduler.IsApplied)||(m_cliSwitches.RestoreScheduler.IsApplied))
			{
				string[] args=null;
				if ((m_cliSwitches.BackupScheduler.IsApplied)&&(!restoreSchedule))
					args=m_cliSwitches.BackupScheduler.StringArray;
				else if (m_cliSwitches.RestoreScheduler.IsApplied)
					args=m_cliSwitches.RestoreScheduler.StringArray;
				else if (m_cliSwitches.Scheduler.IsApplied)
					args=m_cliSwitches.Scheduler.StringArray;

				// The first scheduler value names the kind, compared case-insensitively: once,
				// daily, weekly or monthly. The remaining values are key:value arguments read by
				// the matching parser.
				if (args[0].ToLower()=="once")
					return ExtractOneTimeScheduler(args);

				if (args[0].ToLower()=="daily")
					return ExtractDailyScheduler(args);

				if (args[0].ToLower()=="weekly")
					return ExtractWeeklyScheduler(args);

				if (args[0].ToLower()=="monthly")
					return ExtractMonthlyScheduler(args);
			}
			
			return null;
		}

		/// <summary>
		/// Extracts the one time scheduler.
		/// </summary>
		/// <param name="schedulerArgs">The scheduler args.</param>
		/// <returns></returns>
		private ScheduleInfo ExtractOneTimeScheduler(string[] schedulerArgs)
		{
			// extract data
			int dd=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"dd:", "day:"}, CliStrings.OneTimeScheduler);
			// Missing arguments come back as 0. Negative values are rejected below; zero day,
			// month or year pass that check but make the DateTime constructor throw.
			int mm=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"mo:", "month:"}, CliStrings.OneTimeScheduler);
			int yyyy=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"yyyy:", "year:"}, CliStrings.OneTimeScheduler);
			int hh=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"hh:", "hours:"}, CliStrings.OneTimeScheduler);
			int min=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"mm:", "minutes:"}, CliStrings.OneTimeScheduler);
			int ss=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"ss:", "seconds:"}, CliStrings.OneTimeScheduler);

			if ((dd<0)||(mm<0)||(yyyy<0)||(hh<0)||(min<0)||(ss<0))
			{
				throw new Exception("One time scheduler arguments not correctly set");
			}

			// The one-time schedule fires once at this exact local date and time.
			return new OneTimeSchedule(new DateTime(yyyy, mm, dd, hh, min, ss));
		}

		/// <summary>
		/// Extracts the every day scheduler.
		/// </summary>
		/// <param name="schedulerArgs">The scheduler args.</param>
		/// <returns></returns>
		private ScheduleInfo ExtractDailyScheduler(string[] schedulerArgs)
		{
			// Extract and validate days for scheduler 
			int everyDays=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"e:", "every:"}, CliStrings.DailyScheduler);
			// The once-a-day form is chosen when any value contains "onceat" or "oat"; only
			// otherwise is an exact "every" or "ev" value checked. With neither, the method
			// returns null and the job runs at once.
			bool occuranceOnce=schedulerArgs.Where(item => (item.Contains("onceat"))||(item.Contains("oat"))).FirstOrDefault()!=null;
			// Extract switches accordingly to the occurance value - occur once daily or occur multiple times daily
			if (occuranceOnce)
			{
				int hh=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"hh:", "hours:"}, CliStrings.DailyScheduler);
				int min=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"mm:", "minutes:"}, CliStrings.DailyScheduler);
				int ss=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"ss:", "seconds:"}, CliStrings.DailyScheduler);
				// Without a complete start date the start is the current moment; without a
				// complete end date the schedule has no end.
				DateTime startDate=ExtractStartDate(schedulerArgs);
				DateTime? endDate=ExtractEndDate(schedulerArgs);

				// A start on or after the end is rejected.
				if ((startDate!=null)&&(endDate!=null)&&(startDate>=endDate))
					throw new Exception("End date should be greater than start date");

				// everyDays comes from the e/every argument and is 0 when that is missing.
				return new DailySchedule(everyDays, new DailyOccurance(new Time(hh, min, ss)), new Duration(startDate, endDate));
			}
			else if (schedulerArgs.Where(item => (item=="every")||(item=="ev")).FirstOrDefault()!=null)
			{
				int hh=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"hh:", "hours:"}, CliStrings.DailyScheduler);
				int min=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"mm:", "minutes:"}, CliStrings.DailyScheduler);
				int shh=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"shh:", "starthours:"}, CliStrings.DailyScheduler);
				int smin=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"smm:", "startminutes:"}, CliStrings.DailyScheduler);
				int sss=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"sss:", "startseconds:"}, CliStrings.DailyScheduler);
				int ehh=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"ehh:", "endhours:"}, CliStrings.DailyScheduler);
				int emin=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"emm:", "endminutes:"}, CliStrings.DailyScheduler);
				int ess=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"ess:", "endseconds:"}, CliStrings.DailyScheduler);
				DateTime startDate=ExtractStartDate(schedulerArgs);
				DateTime? endDate=ExtractEndDate(schedulerArgs);

				if ((startDate!=null)&&(endDate!=null)&&(startDate>=endDate))
					throw new Exception("End date should be greater than start date");

				// In the repeating form, the first Time holds the hh/mm values with seconds fixed
				// at 0, and the next two hold the start and end times of the daily window.
				return new DailySchedule(everyDays, new DailyOccurance(new Time(hh, min, 0), new Time(shh, smin, sss), new Time(ehh, emin, ess)), new Duration(startDate, endDate));
			}

			return null;
		}

		/// <summary>
		/// Extracts the weekly scheduler.
		/// </summary>
		/// <param name="schedulerArgs">The scheduler args.</param>
		/// <returns></returns>
		private ScheduleInfo ExtractWeeklyScheduler(string[] schedulerArgs)
		{
			// Extracting/validating data for SimpleWeeklyScheduler
			int every=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"e:", "every:"}, CliStrings.WeeklyScheduler);

			// Weekdays are a comma list such as "mon,wed,fri". The list is required; a missing
			// wd/weekdays argument throws.
			string weekDaysArg=ExtractStringArgumentValue(schedulerArgs, new string[] {"wd:", "weekdays:"}, CliStrings.WeeklyScheduler);
			// ExtractWeekDays ORs the days together, so "mon,fri" gives Monday | Friday; unknown
			// names add WeekDay.None.
			WeekDay weekDays=ExtractWeekDays(weekDaysArg.Split(new string[] {","}, StringSplitOptions.RemoveEmptyEntries));

			bool occuranceOnce=schedulerArgs.Where(item => (item.Contains("onceat"))||(item.Contains("oat"))).FirstOrDefault()!=null;
			// Extract switches accordingly to the occurance value - occur once daily or occur multiple times daily
			if (occuranceOnce)
			{
				int hh=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"hh:", "hours:"}, CliStrings.WeeklyScheduler);
				int min=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"mm:", "minutes:"}, CliStrings.WeeklyScheduler);
				int ss=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"ss:", "seconds:"}, CliStrings.WeeklyScheduler);
				DateTime startDate=ExtractStartDate(schedulerArgs);
				DateTime? endDate=ExtractEndDate(schedulerArgs);

				if ((startDate!=null)&&(endDate!=null)&&(startDate>=endDate))
					throw new Exception("End date should be greater than start date");

				// Same start and end date rules as the daily schedule.
				return new WeeklySchedule(every, weekDays, new DailyOccurance(new Time(hh, min, ss)), new Duration(startDate, endDate));
			}
			else if (schedulerArgs.Where(item => (item=="every")||(item=="ev")).FirstOrDefault()!=null)
			{
				int hh=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"hh:", "hours:"}, CliStrings.WeeklyScheduler);
				int min=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"mm:", "minutes:"}, CliStrings.WeeklyScheduler);
				int shh=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"shh:", "starthours:"}, CliStrings.WeeklyScheduler);
				int smin=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"smm:", "startminutes:"}, CliStrings.WeeklyScheduler);
				int sss=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"sss:", "startseconds:"}, CliStrings.WeeklyScheduler);
				int ehh=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"ehh:", "endhours:"}, CliStrings.WeeklyScheduler);
				int emin=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"emm:", "endminutes:"}, CliStrings.WeeklyScheduler);
				int ess=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"ess:", "endseconds:"}, CliStrings.WeeklyScheduler);
				DateTime startDate=ExtractStartDate(schedulerArgs);
				DateTime? endDate=ExtractEndDate(schedulerArgs);

				if ((startDate!=null)&&(endDate!=null)&&(startDate>=endDate))
					throw new Exception("End date should be greater than start date");

				// Same layout as the daily repeating form: interval time, then window start and
				// end.
				return new WeeklySchedule(every, weekDays, new DailyOccurance(new Time(hh, min, 0), new Time(shh, smin, sss), new Time(ehh, emin, ess)), new Duration(startDate, endDate));
			}

			return null;
		}

		/// <summary>
		/// Extracts the monthly scheduler.
		/// </summary>
		/// <param name="schedulerArgs">The scheduler args.</param>
		/// <returns></returns>
		private ScheduleInfo ExtractMonthlyScheduler(string[] schedulerArgs)
		{
			int onDay=0;
			MonthlySegment monthlySegment=MonthlySegment.None;
			WeekDay weeklyDay=WeekDay.None;

			// Extract and validate common values
			int every=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"e:", "every:"}, CliStrings.MonthlyScheduler);
			// A value containing "od:" or "onday:" selects a fixed day of the month; otherwise the
			// on argument gives a relative day.
			bool isOnDay=schedulerArgs.Where(item => (item.Contains("od:"))||(item.Contains("onday:"))).FirstOrDefault()!=null;
			if (isOnDay)
				onDay=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"od:", "onday:"}, CliStrings.MonthlyScheduler);

			// Extract and validate specific values - foreach subscheduler
			if (!isOnDay)
			{
				// The on value is segment,weekday, so "on:l,fri" gives Last and Friday. Only the
				// first two items are read, and a value without a comma throws when reading the
				// weekday.
				string args=ExtractStringArgumentValue(schedulerArgs, new string[] {"on:", "on:"}, CliStrings.MonthlyScheduler);
				string[] onArgs=args.Split(new string[] {","}, StringSplitOptions.RemoveEmptyEntries);
				monthlySegment=ExtractMonthlySegment(onArgs[0]);
				weeklyDay=ExtractWeekDay(onArgs[1]);
			}

			bool occuranceOnce=schedulerArgs.Where(item => (item.Contains("onceat"))||(item.Contains("oat"))).FirstOrDefault()!=null;
			// Extract switches accordingly to the occurance value - occur once daily or occur multiple times daily
			if (occuranceOnce)
			{
				int hh=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"hh:", "hours:"}, CliStrings.MonthlyScheduler);
				int min=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"mm:", "minutes:"}, CliStrings.MonthlyScheduler);
				int ss=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"ss:", "seconds:"}, CliStrings.MonthlyScheduler);
				DateTime startDate=ExtractStartDate(schedulerArgs);
				DateTime? endDate=ExtractEndDate(schedulerArgs);

				if ((startDate!=null)&&(endDate!=null)&&(startDate>=endDate))
					throw new Exception("End date should be greater than start date");

				// The fixed-day and relative-day constructors take the same occurrence and
				// duration; isOnDay decides which is used.
				return isOnDay ? new MonthlySchedule(onDay, every, new DailyOccurance(new Time(hh, min, ss)), new Duration(startDate, endDate)) : new MonthlySchedule(monthlySegment, weeklyDay, every, new DailyOccurance(new Time(hh, min, ss)), new Duration(startDate, endDate));
			}
			else if (schedulerArgs.Where(item => (item=="every")||(item=="ev")).FirstOrDefault()!=null)
			{
				int hh=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"hh:", "hours:"}, CliStrings.MonthlyScheduler);
				int min=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"mm:", "minutes:"}, CliStrings.MonthlyScheduler);
				int shh=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"shh:", "starthours:"}, CliStrings.MonthlyScheduler);
				int smin=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"smm:", "startminutes:"}, CliStrings.MonthlyScheduler);
				int sss=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"sss:", "startseconds:"}, CliStrings.MonthlyScheduler);
				int ehh=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"ehh:", "endhours:"}, CliStrings.MonthlyScheduler);
				int emin=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"emm:", "endminutes:"}, CliStrings.MonthlyScheduler);
				int ess=ExtractIntegerArgumentValue(schedulerArgs, new string[] {"ess:", "endseconds:"}, CliStrings.MonthlyScheduler);
				DateTime startDate=ExtractStartDate(schedulerArgs);
				DateTime? endDate=ExtractEndDate(schedulerArgs);

				if ((startDate!=null)&&(endDate!=null)&&(startDate>=endDate))
					throw new Exception("End date should be greater than start date");

				// Same choice for the repeating form.
				return isOnDay ? new MonthlySchedule(onDay, every, new DailyOccurance(new Time(hh, min, 0), new Time(shh, smin, sss), new Time(ehh, emin, ess)), new Duration(startDate, endDate)) : new MonthlySchedule(monthlySegment, weeklyDay, every, new DailyOccurance(new Time(hh, min, 0), new Time(shh, smin, sss), new Time(ehh, emin, ess)), new Duration(startDate, endDate));
			}

			return null;
		}

		/// <summary>
		/// Extracts the monthly segment.
		/// </summary>
		/// <param name="monthlySegment">The monthly segment.</param>
		/// <returns></returns>
		private MonthlySegment ExtractMonthlySegment(string monthlySegment)
		{
			// Matching is case-insensitive. "fo" stands for fourth because "f" already means
			// first; anything else gives None.
			if ((monthlySegment.ToLower()=="f")||(monthlySegment.ToLower()=="first"))
				return MonthlySegment.First;

			if ((monthlySegment.ToLower()=="fo")||(monthlySegment.ToLower()=="fourth"))
				return MonthlySegment.Fourth;

			if ((monthlySegment.ToLower()=="l")||(monthlySegment.ToLower()=="last"))
				return MonthlySegment.Last;

			if ((monthlySegment.ToLower()=="s")||(monthlySegment.ToLower()=="second"))
				return MonthlySegment.Second;

			if ((monthlySegment.ToLower()=="t")||(monthlySegment.ToLower()=="third"))
				return MonthlySegment.Third;

			return MonthlySegment.None;
		}

		private WeekDay ExtractWeekDay(string weekDay)
		{
			// Both the three-letter and full names are accepted in any case; anything else gives
			// None.
			if ((weekDay.ToLower() == "mon") || (weekDay.ToLower() == "monday"))
				return WeekDay.Monday;
			
			if ((weekDay.ToLower() == "tue") || (weekDay.ToLower() == "tuesday"))
				return WeekDay.Tuesday;

			if ((weekDay.ToLower() == "wed") || (weekDay.ToLower() == "wednesday"))
				return WeekDay.Wednesday;

			if ((weekDay.ToLower() == "thu") || (weekDay.ToLower() == "thursday"))
				return WeekDay.Thursday;

			if ((weekDay.ToLower() == "fri") || (weekDay.ToLower() == "friday"))
				return WeekDay.Friday;

			if ((weekDay.ToLower()=="sat")||(weekDay.ToLower()=="saturday"))
				return WeekDay.Saturday;

			if ((weekDay.ToLower()=="sun")||(weekDay.ToLower()=="sunday"))
				return WeekDay.Sunday;

			return WeekDay.None;
		}

		private WeekDay ExtractWeekDays(string[] weekDays)
		{
			// Starts from None and ORs in each parsed day; an empty list gives None.
			WeekDay weekDaysArg=WeekDay.None;
			for (int index=0; index<weekDays.Length; index++)
			{
				weekDaysArg|=ExtractWeekDay(weekDays[index]);
			}

			return weekDaysArg;
		}

		/// <summary>
		/// Extracts the start date.
		/// </summary>
		/// <param name="schedulerArgs">The scheduler args.</param>
		/// <returns></returns>
		private DateTime ExtractStartDate(string[] schedulerArgs)
		{
			// The three parts are found by substring match on the lowercased values. All three
			// must be present, otherwise the current date and time are returned.
			string sddArg=schedulerArgs.Where(item => (item.ToLower().Contains("sdd:"))||(item.ToLower().Contains("startday:"))).FirstOrDefault();
			string smmArg=schedulerArgs.Where(item => (item.ToLower().Contains("smo:"))||(item.ToLower().Contains("startmonth:"))).FirstOrDefault();
			string syyyyArg=schedulerArgs.Where(item => (item.ToLower().Contains("syyyy:"))||(item.ToLower().Contains("startyear:"))).FirstOrDefault();

			if ((sddArg!=null)&&(smmArg!=null)&&(syyyyArg!=null))
			{
				// Each part goes through int.Parse, so a non-numeric value throws, and an
				// impossible day such as 31 in a 30-day month makes DateTime throw.
				int dd=int.Parse(ExtractArgValue(sddArg));
				int mm=int.Parse(ExtractArgValue(smmArg));
				int yyyy=int.Parse(ExtractArgValue(syyyyArg));
				return new DateTime(yyyy, mm, dd);
			}

			// This fallback includes the current time of day.
			return DateTime.Now;
		}

		/// <summary>
		/// Extracts the end date.
		/// </summary>
		/// <param name="schedulerArgs">The scheduler args.</param>
		/// <returns></returns>
		private DateTime? ExtractEndDate(string[] schedulerArgs)
		{
			// The end date uses the same rule: all three parts or none, and null means no end.
			string eddArg=schedulerArgs.Where(item => (item.ToLower().Contains("edd:"))||(item.ToLower().Contains("endday:"))).FirstOrDefault();
			string emmArg=schedulerArgs.Where(item => (item.ToLower().Contains("emo:"))||(item.ToLower().Contains("endmonth:"))).FirstOrDefault();
			string eyyyyArg=schedulerArgs.Where(item => (item.ToLower().Contains("eyyyy:"))||(item.ToLower().Contains("endyear:"))).FirstOrDefault();

			if ((eddArg!=null)&&(emmArg!=null)&&(eyyyyArg!=null))
			{
				int dd=int.Parse(ExtractArgValue(eddArg));
				int mm=int.Parse(ExtractArgValue(emmArg));
				int yyyy=int.Parse(ExtractArgValue(eyyyyArg));
				return new DateTime(yyyy, mm, dd);
			}

			return null;
		}

		/// <summary>
		/// Extracts the integer argument value.
		/// </summary>
		/// <param name="args">The args.</param>
		/// <param name="keyWords">The key words.</param>
		/// <param name="exceptionTitle">The exception title.</param>
		/// <returns></returns>
		private int ExtractIntegerArgumentValue(string[] args, string[] keyWords, string exceptionTitle)
		{
			// Keywords are matched at the start of the raw argument, case-sensitively, and the
			// first argument starting with either keyword wins.
			string arg=args.Where(item => (item.StartsWith(keyWords[0])||(item.StartsWith(keyWords[1])))).FirstOrDefault();
			// A missing argument gives 0, so callers cannot tell "absent" from "0"; a non-numeric
			// value makes int.Parse throw a FormatException.
			if (arg==null)
			{
				return 0;
			}

			return int.Parse(ExtractArgValue(arg));
		}

		/// <summary>
		/// Extracts the string argument value.
		/// </summary>
		/// <param name="args">The args.</param>
		/// <param name="keyWords">The key words.</param>
		/// <param name="exceptionTitle">The exception title.</param>
		/// <returns></returns>
		private string ExtractStringArgumentValue(string[] args, string[] keyWords, string exceptionTitle)
		{
			// Keywords are matched case-sensitively at the start of each value, and the first
			// value that matches wins.
			string arg=args.Where(item => (item.StartsWith(keyWords[0])||(item.StartsWith(keyWords[1])))).FirstOrDefault();
			// The message names the first keyword, for example "...: s: is unrecognized argument".
			if (arg==null)
				throw new Exception(string.Format("{0}: {1} is unrecognized argument", exceptionTitle, keyWords[0]));

			// The value comes back lowercased and cut at any further colon, so this suits names
			// and flags but not paths.
			return ExtractArgValue(arg);
		}

		/// <summary>
		/// Extracts the path.
		/// </summary>
		/// <param name="args">The args.</param>
		/// <param name="keyWords">The key words.</param>
		/// <param name="exceptionTitle">The exception title.</param>
		/// <returns></returns>
		private string ExtractPath(string[] args, string[] keyWords, string exceptionTitle)
		{
			// Paths are cut differently from other values: the key is removed from the raw text
			// instead of splitting on colons.
			string arg=args.Where(item => (item.StartsWith(keyWords[0])||(item.StartsWith(keyWords[1])))).FirstOrDefault();
			if (arg==null)
				throw new Exception(string.Format("{0}: {1} is unrecognized argument", exceptionTitle, keyWords[0]));

			// The key has no colon after the split, so one is appended. For "l:C:\Bak" the key
			// becomes "l:", and removing it along with any double quotes leaves "C:\Bak" with its
			// case and drive colon intact.
			string key=ExtractArgKey(arg);
			key=!key.Contains(":") ? key+":" : key;
			return arg.Replace(key, "").Replace("\"","");
		}

		/// <summary>
		/// Extracts the notification info.
		/// </summary>
		/// <returns></returns>
		private NotificationInfo ExtractNotificationInfo()
		{
			// With no notification switch, jobs carry null and no notice is sent.
			if (!m_cliSwitches.Notification.IsApplied)
				return null;

			string[] args=m_cliSwitches.Notification.StringArray;
			// Both ev/events and em/emails are required once the switch is applied; a missing one
			// throws.
			string events=ExtractStringArgumentValue(args, new string[] { "ev:", "events:" }, CliStrings.NotificationOptions);
			string emails=ExtractStringArgumentValue(args, new string[] { "em:", "emails:" }, CliStrings.NotificationOptions);

			return new NotificationInfo(ExtractNotifyEvents(events), ExtractEmails(emails));
		}

		private List<NotifyEvents> ExtractNotifyEvents(string args)
		{
			List<NotifyEvents> events=new List<NotifyEvents>();
			// The events value is a comma list; only "failure" and "success" in any case are
			// recognized, other words are skipped, and a repeated word adds its event twice.
			string[] notificationEvents=args.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string eventItem in notificationEvents)
			{
				if (eventItem.ToLower()=="failure")
					events.Add(NotifyEvents.OnFailure);

				if (eventItem.ToLower()=="success")
					events.Add(NotifyEvents.OnSuccess);
			}

			return events;
		}

		private List<string> ExtractEmails(string args)
		{
			// Recipients are split on commas with empty entries dropped; they arrive lowercased
			// because ExtractStringArgumentValue lowercases values.
			string[] parts=args.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
			return parts.ToList();
		}

		#endregion

		#region IDisposable Implementation

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// The usual dispose pattern: Dispose(true) does the work and the finalizer call is
			// suppressed.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes the specified disposing.
		/// </summary>
		/// <param name="disposing">if set to <c>true</c> [disposing].</param>
		protected virtual void Dispose(bool disposing)
		{
		}
        
        #endregion

		        #region Get - Properties

        /// <summary>
        /// Gets the application options as string.
        /// </summary>
        /// <value>The application options as string.</value>
        protected override string AppOptionsAsString
        {
            // Returns an empty string, so this class supplies no options text.
            get
            {
                return string.Empty;
            }
        }
        
        /// <summary>
        /// Gets the product support forum link.
        /// </summary>
        /// <value>The product support forum.</value>
        protected override string ProductSupportForum
        {
            // Also returns an empty string.
            get
            {
                return string.Empty;
            }
        } 
        #endregion
		#region Fields
		/// <summary>
		/// Switch collection
		/// </summary>
		private ManageSwitchCollection m_cliSwitches;
		#endregion
    }
}
