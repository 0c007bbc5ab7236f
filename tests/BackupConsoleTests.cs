using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelsaRen.Manage.Communication;
using SelsaRen.Manage.Shared;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The backup console against the dispatcher stand-in and its data file: instances
    /// SQL1 (Sales, HR, Inventory) and SQL2 (Sales, Reports), the policy Nightly, one old alert.
    /// </summary>
    public sealed class BackupConsoleTests : IDisposable
    {
        /// <summary>
        /// A scheduler argument list for one run at 2030-01-01 00:00:00, as the "Once on 2030-01-01
        /// 00:00:00" row in PrintJobsShowsTheLastN shows; after -sch it makes commands report
        /// "Scheduled successfully" instead of "Executed successfully".
        /// </summary>
        private static readonly string[] ONCE = { "once", "dd:1", "month:1", "yyyy:2030", "hh:0", "minutes:0", "ss:0" };
        private readonly StandIn m_dispatcher = new StandIn("Dispatcher.exe", "stubs/Dispatcher/Dispatcher.xml");
        private readonly string m_home;

        public BackupConsoleTests()
        {
            string dataFolder = Programs.NewDataFolder(out m_home);
            string config = File.ReadAllText(Path.Combine(Programs.RepositoryRoot, "src/SelsaRen/Manage/ConsoleApp/WelteNia.cfg"));
            File.WriteAllText(Path.Combine(dataFolder, "WelteNia.cfg"), config.Replace(":8731/", ":" + m_dispatcher.Port + "/"));
        }

        public void Dispose()
        {
            m_dispatcher.Dispose();
        }

        [Fact]
        public void BackupExecutesEachDatabase()
        {
            // The output has one line per database, in the order they were given; "sql1" and "hr"
            // match SQL1 and HR case-insensitively and are printed with the stored casing.
            Assert.Equal(new[]
            {
                "Command [Action:Backup | SQLServer:SQL1 | Database:Sales]: Executed successfully",
                "Command [Action:Backup | SQLServer:SQL1 | Database:HR]: Executed successfully"
            }, Lines("-c", "backup", "-s", "sql1", "-dbs", "Sales", "hr"));
        }

        [Fact]
        public void ScheduledBackupCarriesEveryOption()
        {
            // Only lines ending in "Scheduled successfully" are counted, one per database, since
            // -sch turns execution into scheduling.
            Assert.Equal(2, Lines("-c", "b", "-s", "sql1.example.local", "-dbs", "Sales", "HR", "-bt", "diff", "-bsn", "Nightly", "-l", "/b1", "/b2", "-m", "/m1",
                "-com", "enabled", "-ui", "-rbsd", "7", "-encalg", "aes256", "-enctyp", "asymmetric", "-encn", "Key1", "-fg", "Sales:[PRIMARY,FG2]", "HR:[PRIMARY]",
                "-sch", "daily", "e:2", "oat", "hh:1", "mm:30", "ss:0", "-notify", "ev:success,failure", "em:a@x.org,b@x.org")
                .Count(line => line.EndsWith("Scheduled successfully")));

            var commands = Jobs().Select(job => (BackupCommand)job.Command).ToList();
            Assert.Equal(new[] { "Sales", "HR" }, commands.Select(command => command.Database.Name));
            BackupCommand sales = commands[0];
            Assert.Equal(BackupType.Differential, sales.BackupType);
            Assert.Equal(BackupComponent.Files, sales.BackupComponent);
            Assert.Equal(new[] { "PRIMARY", "FG2" }, sales.FilesOrFilegroups);
            Assert.Equal(new[] { "PRIMARY" }, commands[1].FilesOrFilegroups);
            // Each destination is the -l folder, a slash, the -bsn name and ".bak": "/b1" with
            // "Nightly" gives "/b1/Nightly.bak".
            Assert.Equal(new[] { "/b1/Nightly.bak", "/b2/Nightly.bak" }, sales.Destinations);
            Assert.Equal(new[] { "/m1" }, sales.Mirrors);
            Assert.Equal(BackupCompression.Compress, sales.Compression);
            Assert.True(sales.UseInit);
            Assert.False(sales.UseFormat);
            Assert.Equal(7, sales.RetainDays);
            Assert.Equal(EncryptionAlghoritm.Aes256, sales.EncryptionAlghoritm);
            Assert.Equal(EncryptorType.Asymmetric, sales.EncryptorType);
            Assert.Equal("Key1", sales.EncryptorName);

            // "e:2" with hh:1 and mm:30 shows up as "Every 2 day(s), once at 01:30:00", and
            // "ev:success,failure" comes back as the notify values "Success Error".
            JobInfo first = Jobs()[0];
            Assert.StartsWith("Every 2 day(s), once at 01:30:00, from ", first.Schedule.Description);
            Assert.Equal("Success Error", string.Join(" ", first.Notification.NotifyOn));
            Assert.Equal(new[] { "a@x.org", "b@x.org" }, first.Notification.NotifyEmails.Select(email => email.Email));
        }

        [Fact]
        public void BackupWithoutOptionsUsesDefaults()
        {
            // With no -l, -bt, -com or -notify, the job gets a default destination pattern, a Full
            // backup, ServerDefault compression and no notification; "-ui false" clears UseInit,
            // and servercertificate without -encn leaves EncryptorName null.
            Lines("-c", "backup", "-s", "SQL2", "-dbs", "Reports", "-encalg", "aes128", "-enctyp", "servercertificate", "-ui", "false", "-sch", ONCE);

            JobInfo job = Jobs().Single();
            var command = (BackupCommand)job.Command;
            Assert.Equal(new[] { "/backups/sql2/%DATABASE% - %BACKUPTYPE%%DATE%%TIME24H%.bak" }, command.Destinations);
            Assert.Equal(BackupType.Full, command.BackupType);
            Assert.Equal(BackupCompression.ServerDefault, command.Compression);
            Assert.False(command.UseInit);
            Assert.Null(command.EncryptorName);
            Assert.Null(job.Notification);
        }

        [Fact]
        public void BackupOfUnknownDatabaseOrServerSendsNothing()
        {
            // Because Payroll is unknown, not even Sales gets an "Executed" line, so the whole
            // command is refused before anything runs; an unknown instance SQL9 is refused the
            // same way.
            Assert.Equal(new[] { "Inaccessible or missing database Payroll" }, Lines("-c", "backup", "-s", "SQL1", "-dbs", "Sales", "Payroll"));
            Assert.Equal(new[] { "SQL Server instance not found." }, Lines("-c", "backup", "-s", "SQL9", "-dbs", "Sales"));
            // The single alert is the old one from the data file, so neither refused command added
            // an alert.
            Assert.Single(new CentralController(Address).GetAlerts(new AlertFilter()));
        }

        [Fact]
        public void RestoreFromSpecificFiles()
        {
            // "reports" is matched to Reports, and both -sbf files go into one restore.
            Assert.Equal(new[] { "Command [Action:Restore | SQLServer:SQL2 | Database:Reports]: Executed successfully" },
                Lines("-c", "restore", "-s", "SQL2", "-dbs", "reports", "-sbf", "/b/r1.bak", "/b/r2.bak"));

            // "r" is accepted as the restore command, "lfdtlog" maps to LatestFullDiffTlog, and
            // without a new database DataFolders stays null.
            Lines("-c", "r", "-s", "SQL2", "-dbs", "Reports", "-sbf", "/b/r1.bak", "-rt", "lfdtlog", "-kconn", "false", "-sch", ONCE);
            var command = (RestoreCommand)Jobs().Single().Command;
            Assert.Equal(RestoreFrom.SpecificBackup, command.RestoreFrom);
            Assert.Equal(new[] { "/b/r1.bak" }, command.BackupFiles);
            Assert.Equal(PatternRestoreType.LatestFullDiffTlog, command.RestoreType);
            Assert.False(command.KillExistingConnections);
            Assert.False(command.CreateNewDatabase);
            Assert.Null(command.DataFolders);
        }

        [Fact]
        public void RestoreFromFolderScanIntoNewDatabase()
        {
            // Archive is not among SQL1's databases, yet the restore is still scheduled and comes
            // back with CreateNewDatabase true; -fs reads triples of path, file pattern and
            // subfolder flag.
            Assert.Equal(new[] { "Command [Action:Restore | SQLServer:SQL1 | Database:Archive]: Scheduled successfully" },
                Lines("-c", "restore", "-s", "SQL1", "-dbs", "Archive", "-fs", "/b", "*.bak", "true", "/logs", "*.trn", "false",
                    "-rt", "lfd", "-uddf", "false", "-dff", "/data", "-lff", "/log", "-sch", ONCE));

            var command = (RestoreCommand)Jobs().Single().Command;
            Assert.Equal(RestoreFrom.FolderScan, command.RestoreFrom);
            Assert.Equal(new[] { "/b *.bak True", "/logs *.trn False" }, command.Patterns.Select(pattern => pattern.Path + " " + pattern.FilenamePattern + " " + pattern.SearchSubfolders));
            Assert.Equal(PatternRestoreType.LatestFullDiff, command.RestoreType);
            Assert.True(command.CreateNewDatabase);
            Assert.Equal("/data", command.DataFolders.DataFolder);
            Assert.Equal("/log", command.DataFolders.LogFolder);
        }

        [Fact]
        public void LogShippingInitializesDestinationAndSchedulesBothSides()
        {
            // Without -ides the destination is first initialized by an executed backup on SQL1 and
            // an executed restore on SQL2, and only then are both sides scheduled; the destination
            // is printed as "salescopy".
            Assert.Equal(new[]
            {
                "Command [Action:Backup | SQLServer:SQL1 | Database:Sales]: Executed successfully",
                "Command [Action:Restore | SQLServer:SQL2 | Database:salescopy]: Executed successfully",
                "Command [Action:Log shipping backup | SQLServer:SQL1 | Database:Sales]: Scheduled successfully",
                "Command [Action:Log shipping restore | SQLServer:SQL2 | Database:salescopy]: Scheduled successfully"
            }, Lines("-c", "ls", "-tls", "s:SQL1", "db:sales", "nl:/ls/share", "l:/ls/local",
                "-tld", "s:SQL2", "db:SalesCopy", "rc:ro", "l:/ls/restore", "dc:true", "dff:/data", "lff:/log",
                "-bsch", "daily", "e:1", "ev", "hh:0", "mm:15", "shh:0", "smm:0", "sss:0", "ehh:23", "emm:59", "ess:0",
                "-rsch", "weekly", "e:1", "wd:mon,fri", "oat", "hh:6", "mm:0", "ss:0"));

            // jobs[0] is the backup side from -bsch, every 15 minutes between 00:00:00 and
            // 23:59:00; jobs[1] is the restore side from -rsch, on Monday and Friday.
            List<JobInfo> jobs = Jobs();
            Assert.StartsWith("Every 1 day(s), every 00:15:00 from 00:00:00 to 23:59:00", jobs[0].Schedule.Description);
            Assert.StartsWith("Every 1 week(s) on Monday, Friday, once at 06:00:00", jobs[1].Schedule.Description);
            Assert.Equal("/ls/local", ((LogShippingBackupCommand)jobs[0].Command).LocalFolderLocation);
            var restore = (LogShippingRestoreCommand)jobs[1].Command;
            Assert.Equal("SQL1", restore.SourceServer.InstanceName);
            Assert.Equal("Sales", restore.SourceDatabase);
            Assert.Equal("/ls/share", restore.NetworkLocation);
            // "rc:ro" shows up as STANDBY recovery.
            Assert.Equal(RecoveryOptions.STANDBY, restore.RecoveryMode);
            Assert.Equal("/data", restore.DataFolders.DataFolder);
            Assert.Equal("/log", restore.DataFolders.LogFolder);
        }

        [Fact]
        public void LogShippingWithoutInitializationOnlySchedules()
        {
            // "-ides false" skips the initializing backup and restore, so only the two "Scheduled"
            // lines remain.
            Assert.Equal(2, Lines("-c", "ls", "-tls", "s:SQL1", "db:Sales", "l:/ls/local", "nl:/ls/share", "-tld", "s:SQL2", "db:SalesCopy", "rc:norecovery", "l:/ls/restore", "dc:false",
                "-ides", "false", "-bsch", ONCE, "-rsch", ONCE).Count);
            // If either scheduler is missing, here -rsch, the command prints only this message.
            Assert.Equal(new[] { "Backup/Restore schedulers are not set." }, Lines("-c", "ls", "-bsch", ONCE));
        }

        [Fact]
        public void PrintJobsShowsTheLastN()
        {
            Lines("-c", "backup", "-s", "SQL1", "-dbs", "Sales", "HR", "Inventory", "-sch", ONCE);

            List<string> table = Lines("-c", "prn", "jobs");
            Assert.Contains("Running scheduler jobs [total number: 3]:", table);
            Assert.Contains("| Backup | SQL1      | HR        | Once on 2030-01-01 00:00:00 | ", table);
            Assert.Equal(3, table.Count(line => line.StartsWith("| Backup")));
            // Splitting a row on '|' gives "" at index 0, then action, instance and database, so
            // index 3 is the database; "netp:1" keeps only Inventory, the last of the three.
            Assert.Equal(new[] { "Inventory" }, Lines("-c", "prn", "jobs", "-fi", "netp:1").Where(line => line.StartsWith("| Backup")).Select(line => line.Split('|')[3].Trim()));
        }

        [Fact]
        public void PrintAlertsFiltersByDaysAndCount()
        {
            // Two executed backups add two success alerts to the old HR failure, so three alerts
            // are listed in total.
            Lines("-c", "backup", "-s", "SQL1", "-dbs", "Sales", "Inventory");

            List<string> all = Lines("-c", "prn", "alerts");
            Assert.Contains("| FAIL    | Backup | HR        | SQL1      | Backup failed: the backup folder is full | ", all);
            Assert.Contains("| SUCCESS | Backup | Inventory | SQL1      | Backup executed                          | ", all);
            Assert.Contains("Alerts [total number: 3]:", all);
            // "lnd:1" drops the old alert and leaves a total of 2, while "netp:1" prints only the
            // latest success row, Inventory, even though the header still says 2.
            List<string> recent = Lines("-c", "prn", "alerts", "-fi", "lnd:1", "netp:1");
            Assert.Contains("Alerts [total number: 2]:", recent);
            Assert.Equal(new[] { "Inventory" }, recent.Where(line => line.StartsWith("| SUCCESS")).Select(line => line.Split('|')[3].Trim()));
            Assert.Contains("Alerts [total number: 2]:", Lines("-c", "prn", "alerts", "-fi", "lnd:1"));
            Assert.Equal(new[] { "Inventory" }, Lines("-c", "prn", "alerts", "-fi", "netp:1").Where(line => line.StartsWith("| SUCCESS")).Select(line => line.Split('|')[3].Trim()));
        }

        [Fact]
        public void DeployPolicyPerInstance()
        {
            // The policy name is matched case-insensitively, and each -ps entry is an instance
            // followed by its databases; -l and -pe give a folder and an encryptor per instance,
            // and jobs come back in the -ps order.
            Assert.Equal(new[]
            {
                "Command [Action:Backup | SQLServer:SQL1 | Database:Sales]: Scheduled successfully",
                "Command [Action:Backup | SQLServer:SQL1 | Database:HR]: Scheduled successfully",
                "Command [Action:Backup | SQLServer:SQL2 | Database:Reports]: Scheduled successfully"
            }, Lines("-c", "dbp", "-pn", "nightly", "-ps", "SQL1:Sales,HR", "SQL2:Reports", "-l", "SQL1:/p1", "SQL2:/p2", "-pe", "SQL1:Cert1", "SQL2:Cert2"));

            List<JobInfo> jobs = Jobs();
            var reports = (BackupCommand)jobs[2].Command;
            // The destination is the instance's -l folder plus a file pattern, here "/p2" with
            // "%DATABASE% - %BACKUPTYPE%.bak"; Aes256 and the daily 01:00 schedule are not given
            // on the command line.
            Assert.Equal(new[] { "/p2/%DATABASE% - %BACKUPTYPE%.bak" }, reports.Destinations);
            Assert.Equal("Cert2", reports.EncryptorName);
            Assert.Equal(EncryptionAlghoritm.Aes256, reports.EncryptionAlghoritm);
            Assert.Equal("Cert1", ((BackupCommand)jobs[0].Command).EncryptorName);
            Assert.All(jobs, job => Assert.StartsWith("Every 1 day(s), once at 01:00:00", job.Schedule.Description));
            Assert.Equal(new[] { "Unrecognized policy name Weekly" }, Lines("-c", "dbp", "-pn", "Weekly", "-ps", "SQL1:Sales", "-l", "SQL1:/p1", "-pe", "SQL1:Cert1"));
        }

        /// <summary>
        /// Each row gives the expected start of the schedule description and then the scheduler
        /// arguments, which are appended after -sch.
        /// </summary>
        [Theory]
        [InlineData("Every 1 month(s) on day 15, once at 22:00:00, from 2030-01-01 to 2030-12-31", "monthly", "e:1", "od:15", "oat", "hh:22", "mm:0", "ss:0", "sdd:1", "smo:1", "syyyy:2030", "edd:31", "emo:12", "eyyyy:2030")]
        [InlineData("Every 3 month(s) on the Last Sunday, every 02:00:00 from 01:30:00 to 05:00:00, from 2030-03-01", "monthly", "e:3", "on:last,sun", "ev", "shh:1", "smm:30", "sss:0", "ehh:5", "emm:0", "ess:0", "hh:2", "mm:0", "sdd:1", "smo:3", "syyyy:2030")]
        [InlineData("Once on 2031-02-03 04:05:06", "once", "dd:3", "mo:2", "yyyy:2031", "hh:4", "mm:5", "ss:6")]
        public void SchedulerKinds(string description, params string[] scheduler)
        {
            Lines(new[] { "-c", "backup", "-s", "SQL1", "-dbs", "HR", "-sch" }.Concat(scheduler).ToArray());

            Assert.StartsWith(description, Jobs().Single().Schedule.Description);
        }

        [Fact]
        public void SchedulerEndingBeforeItStartsIsRefused()
        {
            // The end date, 2020-01-01, is given with no start date, the console refuses it with
            // this single line, and no job is left behind.
            Assert.Equal(new[] { "End date should be greater than start date" },
                Lines("-c", "backup", "-s", "SQL1", "-dbs", "HR", "-sch", "weekly", "e:1", "wd:mon", "oat", "hh:1", "mm:0", "ss:0", "edd:1", "emo:1", "eyyyy:2020"));
            Assert.Empty(Jobs());
        }

        [Fact]
        public void EveryCommandNeedsTheDispatcher()
        {
            m_dispatcher.Dispose();

            foreach (string[] args in new[]
            {
                new[] { "-c", "backup", "-s", "SQL1", "-dbs", "Sales" },
                new[] { "-c", "restore", "-s", "SQL1", "-dbs", "Sales", "-sbf", "/b/s.bak" },
                new[] { "-c", "ls", "-bsch", "once", "-rsch", "once" },
                new[] { "-c", "prn", "jobs" },
                new[] { "-c", "prn", "alerts" },
                new[] { "-c", "dbp", "-pn", "Nightly", "-ps", "SQL1:Sales", "-l", "SQL1:/p1", "-pe", "SQL1:Cert1" }
            })
            {
                Assert.Equal(new[] { "Central controller dispatcher not available, initialized or started" }, Lines(args));
            }
        }

        private string Address
        {
            get { return "http://127.0.0.1:" + m_dispatcher.Port + "/"; }
        }

        private List<JobInfo> Jobs()
        {
            // A new controller is built on each call, and tests index the result on the assumption
            // that jobs come back in the order they were scheduled.
            return new CentralController(Address).GetJobs();
        }

        private List<string> Lines(params object[] args)
        {
            // Each argument is either a string[] that is spread out or a single string: ("-sch",
            // ONCE) becomes "-sch", "once", "dd:1" and so on; any other argument type throws
            // InvalidCastException.
            string[] flat = args.SelectMany(arg => arg as string[] ?? new[] { (string)arg }).ToArray();
            // Empty pieces are dropped so that blank output lines don't count toward Single, Equal
            // or Count assertions.
            return Programs.Run(Programs.BackupConsole, m_home, flat).Output.Split('\n').Where(line => line.Length > 0).ToList();
        }
    }
}
