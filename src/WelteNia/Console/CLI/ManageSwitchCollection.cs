/*
 * Declares the console's switches and groups them into help categories for commands, scan type,
 * scan options, scheduler and e-mail. Each switch is built from a short name, a long name and help
 * text, then added to its category. The properties give ManageConsole typed access to what was
 * parsed.
 */
using SelsaRen.Common.Cli;
using WelteNia.Console.Properties;

namespace WelteNia.Console.CLI
{
    public class ManageSwitchCollection : CliSwitchCollection
    {
        public ManageSwitchCollection()
        {
            // The first argument is the category key and the second is the header text shown in
            // help.
            CommandOptions = AddCategory("CommandOptions", CLIStrings.CommandOptions);
            // A multi-string switch. ManageConsole reads only its first value and recognizes "s"
            // or "scan".
            CommandName = new CliMultiStringSwitch("c", "cmd", CLIStrings.HelpCommand);
            CommandOptions.Add(CommandName);

            ScanTypeOptions = AddCategory("ScanTypeOptions", CLIStrings.ScanType);
            // ManageConsole accepts only "domain" or "ip", in any letter case.
            ScanType = new CliMultiStringSwitch("scnty", "scantype", CLIStrings.ScanTypeHelpCommand);
            ScanTypeOptions.Add(ScanType);

            ScanOptions = AddCategory("ScanOptions", CLIStrings.ScanOptions);
            // Used only for domain scans. User and password are required only when dns is given.
            DNS = new CliStringSwitch("dns", "dns", CLIStrings.DNS);
            User = new CliStringSwitch("usr", "user", CLIStrings.User);
            Password = new CliStringSwitch("pass", "password", CLIStrings.Password);
            // Both ends must be dotted IPv4 addresses when the scan type is ip.
            IPFrom = new CliStringSwitch("ipf", "ipfrom", CLIStrings.IPFrom);
            IPTo = new CliStringSwitch("ipt", "ipto", CLIStrings.IPTo);
			// A comma-separated list of server names, passed unchanged to job scheduling.
			ImportedServers = new CliStringSwitch("is", "importedservers", CLIStrings.ImportedServers);
            ScanOptions.Add(DNS);
            ScanOptions.Add(User);
            ScanOptions.Add(Password);
            ScanOptions.Add(IPFrom);
            ScanOptions.Add(IPTo);
            ScanOptions.Add(ImportedServers);

            SchedulerOptions = AddCategory("SchedulerOptions", CLIStrings.SchedulerOptions);
            Scheduler = new CliStringSwitch("sch", "scheduler", CLIStrings.HelpScheduler);
            SchedulerOptions.Add(Scheduler);

            // Unlike the other categories, the headers and help texts here are literal strings,
            // not CLIStrings resources.
            EmailOptions = AddCategory("EmailOptions", "Email options:");
            Subject = new CliStringSwitch("sub", "subject", "Test message subject");
            // A comma-separated list. Each address is notified when the scheduled job succeeds or
            // fails.
            Email = new CliStringSwitch("email", "emailaddress", "Test message email address");
            EmailOptions.Add(Email);
            EmailOptions.Add(Subject);
        }

        internal CliMultiStringSwitch CommandName { get; set; }
        internal CliCategory CommandOptions { get; set; }
        internal CliStringSwitch DNS { get; set; }

        internal CliStringSwitch DomainScan { get; set; }

        internal CliStringSwitch Email { get; set; }

        internal CliCategory EmailOptions { get; set; }

        internal CliStringSwitch ImportedServers { get; set; }

        internal CliStringSwitch IPFrom { get; set; }

        internal CliStringSwitch IPScan { get; set; }

        internal CliStringSwitch IPTo { get; set; }

        internal CliStringSwitch Password { get; set; }
        internal CliStringSwitch PortFrom { get; set; }
        internal CliStringSwitch PortTo { get; set; }

        internal CliCategory ScanOptions { get; set; }

        internal CliMultiStringSwitch ScanType { get; set; }
        internal CliCategory ScanTypeOptions { get; set; }
        internal CliStringSwitch Scheduler { get; set; }
        internal CliMultiStringSwitch SchedulerName { get; set; }
        internal CliCategory SchedulerOptions { get; set; }

        internal CliStringSwitch SCM { get; set; }

        internal CliStringSwitch SqlServer { get; set; }

        internal CliStringSwitch SSAS { get; set; }

        internal CliStringSwitch SSIS { get; set; }

        internal CliStringSwitch SSRP { get; set; }

        internal CliStringSwitch SSRS { get; set; }

        internal CliStringSwitch Subject { get; set; }

        internal CliStringSwitch User { get; set; }

        internal CliStringSwitch WMI { get; set; }
    }
}
