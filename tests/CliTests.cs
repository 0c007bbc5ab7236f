/*
 * Runs the two console programs as separate mono processes, each under a fresh temporary HOME, and
 * checks what they print. The usage tests run a console with no arguments and require exit code 0.
 * They then look for every section heading and use AssertEverySwitchHasHelp to count the switch
 * lines and check their shape. The theory passes bad argument lists to the backup console and
 * compares the whole trimmed output with one expected message, so any extra printed line fails it.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The usage text of both consoles and the command line rules of the CLI library.
    /// </summary>
    public class CliTests
    {
        [Fact]
        public void BackupConsoleWithoutArgumentsPrintsUsage()
        {
            RunResult result = RunWithoutArguments(Programs.BackupConsole);

            foreach (string title in new[] { "Command options:", "Server options:", "Backup options:", "Restore options:", "Log shipping options:",
                "Notification options:", "Scheduler options:", "Printer options:", "Deploy backup policy options:" })
            {
                Assert.Contains(title, result.Output);
            }
            // The backup console's usage must list exactly 40 switch lines, so adding or removing
            // a switch means changing this count.
            AssertEverySwitchHasHelp(result.Output, 40);
        }

        [Fact]
        public void ScanConsoleWithoutArgumentsPrintsUsage()
        {
            RunResult result = RunWithoutArguments(Programs.ScanConsole);

            // "Scan type options" is matched without a colon, so this heading passes whether or
            // not the console prints one after it.
            foreach (string title in new[] { "Command options:", "Scan type options", "Scan options:", "Scheduler options:", "Email options:" })
            {
                Assert.Contains(title, result.Output);
            }
            // Short and long forms are named for these two switches only; every other switch line
            // is checked just by the pattern in AssertEverySwitchHasHelp.
            Assert.Contains("-scnty, -scantype", result.Output);
            Assert.Contains("-sch, -scheduler", result.Output);
            AssertEverySwitchHasHelp(result.Output, 11);
        }

        /// <summary>
        /// Each case gives the expected message first and the remaining values become args. The
        /// last case reaches a restore-specific check, which shows that /C and /SERVER, written
        /// with a slash and in upper case, were taken as switches next to the dash form.
        /// </summary>
        [Theory]
        [InlineData("Unknown switch: -xyz", "-xyz", "-c", "backup")]
        [InlineData("Switch -s: takes one value", "-c", "backup", "-s", "SQL1", "SQL2", "-dbs", "Sales")]
        [InlineData("Switch -rbsd: takes a whole number", "-c", "backup", "-s", "SQL1", "-dbs", "Sales", "-rbsd", "seven")]
        [InlineData("Switch -ui: takes true or false", "-c", "backup", "-s", "SQL1", "-dbs", "Sales", "-ui", "maybe")]
        [InlineData("Backup command: Server not applied", "-c", "backup")]
        [InlineData("Restore command: RestoreFrom (Folder scan|Specific backup) not applied", "/C", "restore", "/SERVER", "SQL1", "-dbs", "Sales")]
        public void BadCommandLineIsReported(string message, params string[] args)
        {
            // Only HOME is used here; the data folder inside it stays empty, so these runs see no
            // configuration file.
            string home;
            Programs.NewDataFolder(out home);

            // The exit code is not checked for these errors, only the text.
            Assert.Equal(message, Programs.Run(Programs.BackupConsole, home, args).Output.Trim());
        }

        private static RunResult RunWithoutArguments(string program)
        {
            string home;
            Programs.NewDataFolder(out home);
            RunResult result = Programs.Run(program, home);
            Assert.Equal(0, result.ExitCode);
            return result;
        }

        /// <summary>
        /// Counts as switch lines only those that start with two spaces and a dash, so a switch
        /// line indented any other way is not counted. Each counted line must hold a short and a
        /// long name, then spaces, then a non-space help character, as in "  -sch, -scheduler  "
        /// followed by text.
        /// </summary>
        private static void AssertEverySwitchHasHelp(string usage, int switchCount)
        {
            var switchLines = usage.Split('\n').Where(line => line.StartsWith("  -")).ToList();
            Assert.Equal(switchCount, switchLines.Count);
            // \w does not match a hyphen, so a switch name with a hyphen inside fails this match.
            Assert.All(switchLines, line => Assert.Matches(new Regex(@"^  -\w+, -\w+ +\S"), line));
        }
    }
}
