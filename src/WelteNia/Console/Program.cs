using SelsaRen.Activation;
using SelsaRen.Common.Cli;
using SelsaRen.Common.Logging;
using SelsaRen.Common.Misc;
using SelsaRen.Common.ReactiveTelemetry;
using SelsaRen.Common.UI;
using SelsaRen.Manage.Shared;
using SelsaRen.Manage.Shared.Classes;
using WelteNia.Console.CLI;
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace WelteNia.Console
{
    /// <summary>
    /// SelsaRen Manage
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Documents application folder
        /// </summary>
        public static readonly string DocumentsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
            "SelsaRen", "SelsaRen Manage");
        /// <summary>
        /// CLI args
        /// </summary>
        public static string[] tmpArgs;
        public static readonly string AppName = Utils.AppName;

        /// <summary>
        /// Application mutex
        /// </summary>
        private const string APPLICATION_MUTEX = "WelteNia";

        /// <summary>
        /// Main form
        /// </summary>
        private static IWin32Window MainForm;

        /// <summary>
        /// Application exit handler
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">Event Data</param>
        /// <remarks>
        /// Not all GUI app executions will fire this event. For example, opening GUI from Console
        /// </remarks>
        private static void Application_ApplicationExit(object sender, EventArgs e)
        {
            // Telemetry shutdown can throw while the process is exiting, so failures are reported
            // and logged here rather than escaping the exit handler.
            try
            {
                Telemetry.Instance.Stop();
            }
            catch (Exception ex)
            {
                // Reporting still goes through telemetry even though its Stop call just failed, so
                // this call may not reach telemetry; the log entry below is the record that
                // remains.
                Telemetry.Instance.Exception(ex);
                Logger.Exception(ex);
            }
        }

        private static void InitializeLogging()
        {
            Logger.LogFolder = Utils.LogFolder;
            // The file name includes the start date, for example WelteNia.20240105.log, so each
            // day's runs share one file and a run that crosses midnight keeps writing to the file
            // of the day it started.
            Logger.LogFileName = string.Format("{0}.{1}.log", "WelteNia", DateTime.Now.ToString("yyyyMMdd"));
            Logger.Level = LoggingLevel.Info;
            // 10485760 bytes is 10 x 1024 x 1024, that is 10 MB.
            Logger.MaxLogSize = 10485760; //10MB
        }

        /// <summary>
        /// Handles unhandled exception event from UI thread
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // Database and Entity Framework errors are only sent to telemetry, not shown as a
            // crash; every other exception goes to the fatal crash handler.
            if (e.Exception is SqlException)
            {
                Telemetry.Instance.Exception(e.Exception);
            }
            else if (e.Exception is EntityException)
            {
                Telemetry.Instance.Exception(e.Exception);
            }
            else
                DisplayException(e.Exception);
        }

        /// <summary>
        /// Handles unhandled exception events from non UI threads
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">Event arguments</param>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Same split as the UI-thread handler, except that database errors here are also
            // written to the log.
            if (e.ExceptionObject is SqlException)
            {
                Telemetry.Instance.Exception(e.ExceptionObject as Exception);

                Logger.Exception(e.ExceptionObject as Exception);
            }
            else if (e.ExceptionObject is EntityException)
            {
                Telemetry.Instance.Exception(e.ExceptionObject as Exception);

                Logger.Exception(e.ExceptionObject as Exception);
            }
            else
                DisplayException(e.ExceptionObject as Exception);
        }

        /// <summary>
        /// Displays an exception
        /// </summary>
        /// <param name="e">Exception to be displayed</param>
        private static void DisplayException(Exception e)
        {
            // The log is written first so the exception is recorded even if the crash dialog or
            // telemetry fails below.
            Logger.Fatal("UNHANDLED EXCEPTION");
            Logger.Exception(e);

            // The crash handler gets MainForm as its owner window; in CLI mode nothing in this
            // file assigns it, so it stays null.
            try
            {
                Telemetry.Instance.Exception(e);

                // treatAsFatal marks this as a crash rather than a recoverable error.
                ErrorHandlingSupport.HandleCrash(MainForm, e, treatAsFatal: true);
            }
            catch (Exception ex)
            {
                Telemetry.Instance.Exception(ex);
                Logger.Exception(ex);
            }
        }

        /// <summary>
        /// The main entry point for the application
        /// </summary>
        private static int Main(string[] args)
        {
            //Initialize and set current product
            ProductInfo.Instance.Initialize(SelsaRenProductId.SQLManage, null);

            // The process exit code is the CLI result code from RunCli.
            return RunCli(args);
        }

        /// <summary>
        /// Run in CLI mode
        /// </summary>
        /// <param name="args">Command line arguments</param>
        private static int RunCli(string[] args)
        {
            // Logging is configured before anything else so that the startup lines and any later
            // exceptions are written to the log.
            InitializeLogging();

            Logger.Info("Running in CLI mode.");
            Logger.Info("SelsaRen Manage {0}.{1}.{2}", Assembly.GetEntryAssembly().GetName().Version.Major,
                Assembly.GetEntryAssembly().GetName().Version.Minor, Assembly.GetEntryAssembly().GetName().Version.Build);

            //Register event handlers for all applicable unhandled exceptions
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            // Only exceptions on Windows Forms message-loop threads arrive here; those on other
            // threads reach the AppDomain handler above.
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);

            // This value is returned when an unexpected exception aborts processing before a
            // result is set.
            int cliResult = (int)CliErrorCode.Unknown;

            // Telemetry is tagged "Registered" only for fully activated installations; any other
            // activation state is reported as "Trial".
            Telemetry.Instance.Initialize(
                ActivationManager.Instance().State == ActivationState.Full ?
                    "Registered" : "Trial",
                ManageOptions.Instance);

            try
            {
                using (var cli = new ManageConsole())
                {
                    cliResult = cli.Process(args);
                }
            }
            catch (CliException x)
            {
                // A CliException carries its own exit code, which replaces Unknown.
                cliResult = x.CliErrorCode;
                Logger.Exception(x);
            }
            catch (Exception x)
            {
                // Any other exception is only logged, so the exit code stays Unknown.
                Logger.Exception(x);
            }
            finally
            {
                // Flushed in all cases so buffered console output is not lost before the process
                // exits.
                SelsaRen.Common.Misc.Console.Out.Flush();
            }

            return cliResult;
        }
    }
}
