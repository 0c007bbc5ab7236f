/*
 * Checks the scan console end to end against a real CRD database. Each test gets its own instance,
 * which starts a CRD SQL server on a free port and writes an encrypted DispatcherCrd.cfg naming it
 * into a fresh data folder, so the console run under that HOME saves its jobs there. Successful
 * runs are verified by reading the single encrypted blob in the Jobs table back as a JobInfo and
 * inspecting its DiscoveryCommand, notification and related servers. Refused runs must leave Jobs
 * empty, and a CRD stopped before the run must produce the schedule failure code.
 */
using System;
using System.Linq;
using SelsaRen.Common.Cli;
using SelsaRen.Manage.Shared;
using SelsaRen.Manage.Shared.Info.Commands;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The scan console: audit jobs saved in a CRD on the SQL Server stand-in.
    /// </summary>
    public sealed class ScanConsoleTests : IDisposable
    {
        /// <summary>
        /// Started in the field initializer, before the constructor runs, so its port is already
        /// known when the configuration is written.
        /// </summary>
        private readonly Crd m_crd = new Crd();
        private readonly string m_home;

        public ScanConsoleTests()
        {
            // NewDataFolder fills m_home and returns the data folder beneath it, which is where
            // the console reads DispatcherCrd.cfg.
            m_crd.WriteConfiguration(Programs.NewDataFolder(out m_home));
        }

        /// <summary>
        /// A second call, as after UnreachableCrdFailsTheSchedule, does nothing, because
        /// StandIn.Dispose skips a process that has already exited.
        /// </summary>
        public void Dispose()
        {
            m_crd.Dispose();
        }

        [Fact]
        public void IpScanIsScheduledInTheCrd()
        {
            RunResult result = Programs.Run(Programs.ScanConsole, m_home, "-c", "scan", "-scnty", "ip", "-ipf", "127.0.0.1", "-ipt", "127.0.0.9", "-is", "SRV1,SRV2", "-email", "a@x.org,b@x.org");

            Assert.Equal((int)CliErrorCode.Success, result.ExitCode);
            JobInfo job = SavedJob();
            var command = (DiscoveryCommand)job.Command;
            Assert.True(command.IpScanEnabled);
            Assert.False(command.DomainScanEnabled);
            Assert.Equal("127.0.0.1", command.IpRangeFrom);
            Assert.Equal("127.0.0.9", command.IpRangeTo);
            Assert.Equal(m_crd.ConnectionInfo.InstanceAddress.SqlAddress, command.CommandTargetInfo);
            Assert.True(job.IsAudit);
            Assert.Equal(new[] { "a@x.org", "b@x.org" }, job.Notification.NotifyEmails.Select(email => email.Email));
            // Joined with spaces, this expects exactly Success then Error in that order, although
            // the run passed no option for it.
            Assert.Equal("Success Error", string.Join(" ", job.Notification.NotifyOn));
            // The comma-separated -is value becomes one related server per name, kept in order,
            // with each name in InstanceName.
            Assert.Equal(new[] { "SRV1", "SRV2" }, job.RelatedServers.Select(server => server.Address.InstanceName));
        }

        [Fact]
        public void DomainScanIsScheduledInTheCrd()
        {
            // The command and scan type are given in mixed and upper case, so both values must be
            // matched without regard to case.
            RunResult result = Programs.Run(Programs.ScanConsole, m_home, "-c", "Scan", "-scnty", "DOMAIN", "-dns", "corp.example", "-usr", "auditor", "-pass", "s3cret", "-email", "a@x.org");

            Assert.Equal((int)CliErrorCode.Success, result.ExitCode);
            JobInfo job = SavedJob();
            var command = (DiscoveryCommand)job.Command;
            Assert.True(command.DomainScanEnabled);
            Assert.False(command.IpScanEnabled);
            Assert.Equal("corp.example", command.DomainName);
            Assert.Equal("auditor", command.DomainLogin);
            Assert.Equal("s3cret", command.DomainPassword);
            // No -is switch was passed, so no related servers are recorded.
            Assert.Empty(job.RelatedServers);
        }

        /// <summary>
        /// The IP case fails on the last octet 300, outside 0 to 255; the domain case fails because
        /// -usr is missing.
        /// </summary>
        [Theory]
        [InlineData(CliErrorCode.ScanTypeMissing, "Scan type missing", "-c", "scan")]
        [InlineData(CliErrorCode.ScanFailed, "Specifies the correct scan type arguments (domain or ip)", "-c", "scan", "-scnty", "foo")]
        [InlineData(CliErrorCode.ScanFailed, "Specifies the from IP range", "-c", "scan", "-scnty", "ip", "-ipf", "127.0.0.1", "-ipt", "127.0.0.300")]
        [InlineData(CliErrorCode.ScanFailed, "User name is missing", "-c", "scan", "-scnty", "domain", "-dns", "corp.example", "-pass", "s3cret")]
        public void InvalidScanIsRefused(CliErrorCode code, string message, params string[] args)
        {
            RunResult result = Programs.Run(Programs.ScanConsole, m_home, args);

            Assert.Equal((int)code, result.ExitCode);
            Assert.Equal(message, result.Output.Trim());
            // Nothing may be written to the CRD when validation fails.
            Assert.Empty(m_crd.Blobs("Jobs"));
        }

        [Fact]
        public void UnreachableCrdFailsTheSchedule()
        {
            // Stopping the server first leaves the saved configuration pointing at a closed port,
            // so saving the job fails.
            m_crd.Dispose();

            RunResult result = Programs.Run(Programs.ScanConsole, m_home, "-c", "scan", "-scnty", "ip", "-ipf", "127.0.0.1", "-ipt", "127.0.0.9");

            Assert.Equal((int)CliErrorCode.ScanScheduleFailed, result.ExitCode);
            // Only the prefix is checked, because the text after it comes from the database
            // client's exception.
            Assert.StartsWith("Could not save scheduler. Error: ", result.Output);
        }

        private JobInfo SavedJob()
        {
            // Single throws unless Jobs holds exactly one row, so a duplicate save also fails the
            // test.
            return GenericDataContractSerializer.FromEncryptedByteArray<JobInfo>(m_crd.Blobs("Jobs").Single());
        }
    }
}
