using System;
using System.Linq;

namespace SelsaRen.Common.Cli
{
    /// <summary>
    /// Base of a command line program: parses the arguments into the switches, validates them and
    /// runs the command. With no arguments it prints the usage.
    /// </summary>
    public abstract class CliProcessor
    {
        /// <summary>
        /// Parses the arguments and processes the command. An error of the parsing, the
        /// validation or the command is written to the console and thrown on to the caller.
        /// </summary>
        /// <returns>The exit code of the command.</returns>
        public int Process(string[] args)
        {
            CliSwitchCollection switches = CreateSwitches();
            if (args.Length == 0)
            {
                WriteUsage(switches);
                return (int)CliErrorCode.Success;
            }

            try
            {
                switches.Parse(args);
                InitializeAndValidateOptions(switches);
                return Process();
            }
            catch (Exception exception)
            {
                WriteLine(exception.Message);
                throw;
            }
        }

        /// <summary>
        /// Text printed above the usage.
        /// </summary>
        protected virtual string AppOptionsAsString
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Support link printed below the usage.
        /// </summary>
        protected virtual string ProductSupportForum
        {
            get { return string.Empty; }
        }

        protected abstract CliSwitchCollection CreateSwitches();

        protected abstract void InitializeAndValidateOptions(CliSwitchCollection switches);

        protected abstract int Process();

        protected void WriteLine(string text)
        {
            Misc.Console.Out.WriteLine(text);
        }

        /// <summary>
        /// Writes each category's title, then its switches with short name, long name and help.
        /// </summary>
        private void WriteUsage(CliSwitchCollection switches)
        {
            if (AppOptionsAsString.Length > 0)
                WriteLine(AppOptionsAsString);

            var allSwitches = switches.Categories.SelectMany(category => category.Switches).ToList();
            int width = allSwitches.Count == 0 ? 0 : allSwitches.Max(item => Names(item).Length);
            foreach (CliCategory category in switches.Categories)
            {
                WriteLine(category.Title);
                foreach (CliSwitch cliSwitch in category.Switches)
                {
                    WriteLine(string.Format("  {0}  {1}", Names(cliSwitch).PadRight(width), cliSwitch.HelpText));
                }
                WriteLine(string.Empty);
            }

            if (ProductSupportForum.Length > 0)
                WriteLine(ProductSupportForum);
        }

        private static string Names(CliSwitch cliSwitch)
        {
            return string.Format("-{0}, -{1}", cliSwitch.ShortName, cliSwitch.LongName);
        }
    }
}
