/*
 * Parses console switches, checks the scan command's options, and turns a valid scan request into
 * a scheduled audit job. CreateSwitches stores the switch collection in m_cliSwitches, which
 * InitializeAndValidateOptions and Process both read, so it must run before either of them.
 * Validation throws CliException for bad input. Process then refreshes the server connection,
 * handles "s" or "scan" by building a DiscoveryCommand through SetDiscoveryMethods, wraps it with
 * e-mail notification settings in a JobInfo, and passes it to XController.Instance.ScheduleJob.
 * Errors become exit codes: a CliException supplies its own code, and anything else leaves
 * Unknown.
 */
using SelsaRen.Common.Cli;
using SelsaRen.Common.Logging;
using SelsaRen.Manage.Shared;
using SelsaRen.Manage.Shared.Classes;
using SelsaRen.Manage.Shared.Info;
using SelsaRen.Manage.Shared.Info.Commands;
using SelsaRen.Manage.UI.Classes.Controller;
using WelteNia.Console.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace WelteNia.Console.CLI
{
    public class ManageConsole : CliProcessor, IDisposable
    {
        AutoResetEvent m_autoResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Assigned in CreateSwitches and read by every later step.
        /// </summary>
        private ManageSwitchCollection m_cliSwitches;
        Guid m_currentJobId = Guid.Empty;
        OperationStatus m_currentJobStatus = null;

        #region IDisposable

        public void Dispose()
        {
        }

        #endregion IDisposable

        #region CliProcessor Members

        protected override CliSwitchCollection CreateSwitches()
        {
            m_cliSwitches = new ManageSwitchCollection();
            return m_cliSwitches;
        }

        protected override void InitializeAndValidateOptions(CliSwitchCollection switches)
        {
            // Only the scan command is checked here. An unknown command or a missing command
            // passes, and Process deals with it.
            if (m_cliSwitches.CommandName.IsApplied)
            {
                // Only the first value of the multi-string switch is used. It is lowercased, so
                // "SCAN" and "S" also match.
                string command = m_cliSwitches.CommandName.StringArray[0];
                command = command.ToLower();

                if (command == "s" || command == "scan")
                {
                    ValidateScanCommand();
                    return;
                }
            }
        }

        protected override int Process()
        {
            // Stays Unknown unless a branch returns or a CliException replaces it. An unrecognized
            // command and a non-CLI exception both end up returning Unknown.
            int result = (int)CliErrorCode.Unknown;

            try
            {
                // If the connection refresh fails, the error is only logged and the command still
                // runs.
                XController.Instance.UpdateCrdConnection();
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message);
            }

            try
            {
                if (!m_cliSwitches.CommandName.IsApplied)
                {
                    // With no command switch there is nothing to do, so the run counts as a
                    // success.
                    return (int)CliErrorCode.Success;
                }

                string command = m_cliSwitches.CommandName.StringArray[0];
                command = command.ToLower();

                if (command == "s" || command == "scan")
                {
                    return ExecuteScan();
                }
                else
                {
                    WriteLine(string.Format(CLIStrings.UnrecognizedCommand, command));
                }
            }
            catch (CliException x)
            {
                // The exception carries its own exit code, for example ScanScheduleFailed from
                // ExecuteScan.
                result = x.CliErrorCode;
                Logger.Exception(x);
                WriteLine(x.Message);
            }
            catch (Exception x)
            {
                Logger.Exception(x);
                WriteLine(x.Message);
            }
            return result;
        }

        private bool CheckIpAddress(string ipString)
        {
            if (string.IsNullOrWhiteSpace(ipString))
                return false;

            string[] splitValues = ipString.Split('.');
            if (splitValues.Length != 4)
                return false;

            return splitValues.All(r => byte.TryParse(r, out _));
        }

        private int ExecuteScan()
        {
            // The scan targets the repository's own SQL address. The schedule name gets the
            // current local time, formatted by the current culture.
            DiscoveryCommand comm = new DiscoveryCommand
            {
                CommandTargetInfo = XController.Repository.ConnectionInfo.InstanceAddress.SqlAddress,
                ScheduleName = "Audit scheduler " + DateTime.Now
            };

            SetDiscoveryMethods(comm);

            //initialize job info
            List<String> importedServersNames = m_cliSwitches.ImportedServers.StringValue.Split(',').ToList();

            NotificationInfo notificationInfo = new NotificationInfo();

            List<EmailAddress> emailAddresses = new List<EmailAddress>();

            List<string> emailDomains = m_cliSwitches.Email.StringValue.Split(',').ToList();

            foreach (var item in emailDomains)
            {
                emailAddresses.Add(new EmailAddress { Checker = true, Email = item });
            }

            List<SelsaRen.Manage.Shared.Enums.NotifyEvents> notifyOnList = new List<SelsaRen.Manage.Shared.Enums.NotifyEvents>();
            // Notifications are sent both when the job succeeds and when it fails.
            notifyOnList.Add(SelsaRen.Manage.Shared.Enums.NotifyEvents.Success);
            notifyOnList.Add(SelsaRen.Manage.Shared.Enums.NotifyEvents.Error);

            notificationInfo.EventCount = 0;
            notificationInfo.NotifyOn = notifyOnList;
            notificationInfo.NotifyEmails = emailAddresses;

            // RelatedServers starts empty. The imported server names go to ScheduleJob as a
            // separate argument.
            JobInfo job = new JobInfo()
            {
                Command = comm,
                InstanceAddress = XController.Repository.ConnectionInfo.InstanceAddress,
                Notification = notificationInfo,
                RelatedServers = new List<SqlServerInfo>(),
                IsAudit = true
            };

            try
            {
                XController.Instance.ScheduleJob(job, importedServersNames);
            }
            catch (Exception exception)
            {
                // Any scheduling failure is wrapped with ScanScheduleFailed, so Process prints the
                // message and returns that code.
                throw new CliException((int)CliErrorCode.ScanScheduleFailed,
                    string.Format(CLIStrings.SaveSchedulerError, exception.Message));
            }

            return (int)CliErrorCode.Success;
        }

        private void SetDiscoveryMethods(DiscoveryCommand comm)
        {
            // This reads ScanType.Value, while validation reads StringArray[0]. For a value other
            // than "domain" or "ip", neither branch runs and both scan flags keep the command's
            // defaults.
            if (m_cliSwitches.ScanType.Value.ToString().ToLower() == "domain")
            {
                comm.IpScanEnabled = false;
                comm.DomainScanEnabled = true;

                //custom domain
                if (m_cliSwitches.DNS.IsApplied)
                {
                    // Custom domain credentials are copied only when the dns switch is given.
                    // Otherwise no domain name or login is set.
                    comm.DomainName = m_cliSwitches.DNS.StringValue;
                    comm.DomainLogin = m_cliSwitches.User.StringValue;
                    comm.DomainPassword = m_cliSwitches.Password.StringValue;
                }
            }
            else if (m_cliSwitches.ScanType.Value.ToString().ToLower() == "ip")
            {
                comm.IpScanEnabled = true;
                comm.DomainScanEnabled = false;

                // The range strings are copied as given; their format was already checked in
                // ValidateScanCommand.
                comm.IpRangeFrom = m_cliSwitches.IPFrom.StringValue;
                comm.IpRangeTo = m_cliSwitches.IPTo.StringValue;
                comm.PortScanEnabled = false;
            }

            //disable unnecessary methods
            comm.ScmScanEnabled = false;
            // These protocol flags are set the same way for both scan types.
            comm.WmiScanEnabled = false;

            //enable necessary methods
            comm.SsrpScanEnabled = true;
            comm.SQLScanEnabled = true;

            //default settings
            comm.SSASScanEnabled = false;
            comm.SSISScanEnabled = false;
            comm.SSRSScanEnabled = false;
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure throws: the scan type must be present,
        /// then it must be "domain" or "ip", then the type-specific switches are checked.
        /// </summary>
        private void ValidateScanCommand()
        {
            if (!m_cliSwitches.ScanType.IsApplied)
            {
                throw new CliException((int)CliErrorCode.ScanTypeMissing, CLIStrings.ScanTypeCommandMissing);
            }

            // The value is compared lowercased, so "IP" and "Domain" are accepted. A value that is
            // present but wrong gives ScanFailed rather than ScanTypeMissing.
            if (m_cliSwitches.ScanType.StringArray[0].ToLower() != "domain" &&
               m_cliSwitches.ScanType.StringArray[0].ToLower() != "ip")
            {
                throw new CliException((int)CliErrorCode.ScanFailed, CLIStrings.ScanTypeValueArgumentError);
            }

            if (m_cliSwitches.ScanType.StringArray[0].ToLower() == "domain")
            {
                // A domain scan without dns needs nothing more. With dns, the name, user and
                // password must all be non-empty, and they are checked in that order, so only the
                // first missing one is reported.
                if (m_cliSwitches.DNS.IsApplied)
                {
                    if (!string.IsNullOrEmpty(m_cliSwitches.DNS.StringValue))
                    {
                        if (!string.IsNullOrEmpty(m_cliSwitches.User.StringValue))
                        {
                            if (string.IsNullOrEmpty(m_cliSwitches.Password.StringValue))
                            {
                                throw new CliException((int)CliErrorCode.ScanFailed, CLIStrings.PasswordMissing);
                            }
                        }
                        else
                        {
                            throw new CliException((int)CliErrorCode.ScanFailed, CLIStrings.UserNameMissing);
                        }
                    }
                    else
                    {
                        throw new CliException((int)CliErrorCode.ScanFailed, CLIStrings.DNSMissing);
                    }
                }
            }
            if (m_cliSwitches.ScanType.StringArray[0].ToLower() == "ip")
            {
                // A missing switch and a malformed address give the same IPError, for both ends of
                // the range.
                if (!m_cliSwitches.IPFrom.IsApplied || !CheckIpAddress(m_cliSwitches.IPFrom.StringValue))
                {
                    throw new CliException((int)CliErrorCode.ScanFailed, CLIStrings.IPError);
                }
                if (!m_cliSwitches.IPTo.IsApplied || !CheckIpAddress(m_cliSwitches.IPTo.StringValue))
                {
                    throw new CliException((int)CliErrorCode.ScanFailed, CLIStrings.IPError);
                }
            }
        }

        #endregion CliProcessor Members
    }
}
