using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace BackEnd.Tests
{
    /// <summary>
    /// Output and exit code of a program run.
    /// </summary>
    public class RunResult
    {
        public int ExitCode;
        public string Output;
    }

    /// <summary>
    /// Runs the programs and stand-ins under mono, each program with its own temporary HOME, so
    /// that its data folder is HOME/.local/share/SelsaRen/WelteNia.
    /// </summary>
    public static class Programs
    {
        public const string BackupConsole = "SelsaRen.Manage.ConsoleApp.exe";
        public const string ScanConsole = "WelteNia.Console.exe";
        public const string Upgrade = "SelsaRen.Manage.Upgrade.exe";

        public static readonly string RepositoryRoot = FindRepositoryRoot();

        /// <summary>
        /// Makes a temporary HOME and returns the product's data folder in it.
        /// </summary>
        public static string NewDataFolder(out string home)
        {
            home = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));
            string dataFolder = Path.Combine(home, ".local", "share", "SelsaRen", "WelteNia");
            Directory.CreateDirectory(dataFolder);
            return dataFolder;
        }

        public static RunResult Run(string program, string home, params string[] args)
        {
            using (Process process = Start(program, home, args))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return new RunResult { ExitCode = process.ExitCode, Output = output };
            }
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        internal static Process Start(string program, string home, string[] args)
        {
            var startInfo = new ProcessStartInfo("mono", Quote(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program)) + " " + string.Join(" ", Array.ConvertAll(args, Quote)))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            startInfo.EnvironmentVariables["HOME"] = home ?? Path.GetTempPath();
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            startInfo.EnvironmentVariables.Remove("XDG_DATA_HOME");
            return Process.Start(startInfo);
        }

        private static string Quote(string arg)
        {
            return "\"" + arg.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        private static string FindRepositoryRoot()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "BackEnd.slnx")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            return folder;
        }
    }

    /// <summary>
    /// A stand-in program on a free loopback port, stopped on Dispose.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private Process m_process;

        /// <summary>
        /// Starts the stand-in; when another process took the free port before it, on another.
        /// </summary>
        /// <param name="program">Dispatcher.exe or SqlServer.exe.</param>
        /// <param name="dataFile">Its data or schema file, from the repository root.</param>
        public StandIn(string program, string dataFile)
        {
            for (int attempt = 1; ; attempt++)
            {
                Port = Programs.FreePort();
                m_process = Programs.Start(program, null, new[] { Port.ToString(), Path.Combine(Programs.RepositoryRoot, dataFile) });
                string line = m_process.StandardOutput.ReadLine();
                if (line != null && line.StartsWith("Listening"))
                    return;

                m_process.WaitForExit();
                if (attempt == 3)
                    throw new InvalidOperationException(program + " did not start: " + line);
            }
        }

        public int Port { get; private set; }

        /// <summary>
        /// Stops the stand-in, unless it is stopped already.
        /// </summary>
        public void Dispose()
        {
            if (!m_process.HasExited)
            {
                m_process.Kill();
                m_process.WaitForExit();
            }
        }
    }
}
