using SelsaRen.Common;
using SelsaRen.Common.Logging;
using SelsaRen.Manage.UI.Classes;
using System;

namespace SelsaRen.Manage.ConsoleApp
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // Logging is configured before the CLI runs so that parsing and command errors land in
            // this run's log file.
            InitializeLogging();
            RunCli(args);
        }

        #region Private methods
        /// <summary>
        /// Parses command line, produces appropriate command and dispatch it for 
        /// execution.
        /// </summary>
        private static int RunCli(string[] args)
        {
            Logger.Info("Running in CLI mode.");

            try
            {
                using (CLI.ManageConsole c = new CLI.ManageConsole())
                {
                    c.Process(args);
                }
            }
            catch (Exception exc) { Logger.Exception(exc); }
            finally { SelsaRen.Common.Misc.Console.Out.Flush(); }

            // Always returns 0, even when an exception was logged, and Main discards the value
            // anyway.
            return 0;
        }

        /// <summary>
        /// Intializes the logging, it creates a new log file every time the program run.
        /// </summary>
        private static void InitializeLogging()
        {
            //Initializes the log file path.
           Logger.LogFolder = ApplicationSettings.LogFolder;
            //create a log file
           Logger.LogFileName = string.Format("WelteNia.{0}.log", DateTime.Now.ToString("yyyyMMddHHmmss"));
            Logger.Level = LoggingLevel.DEBUG;
            // 10 * 1024 * 1024 = 10,485,760 bytes, i.e. a 10 MB cap per log file.
            Logger.MaxLogSize = 10 * 1024 * 1024;
        }

        #endregion Private methods
    }
}
