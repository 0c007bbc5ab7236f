using System;
using System.IO;

namespace SelsaRen.Manage.Shared
{
    /// <summary>
    /// The product's name and the places of its files.
    /// </summary>
    public static class Utils
    {
        public const string AppName = "WelteNia";

        private static readonly string m_dataFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelsaRen", AppName);

        public static string LogFolder
        {
            get { return Path.Combine(m_dataFolder, "Log"); }
        }

        /// <summary>
        /// The central controller dispatcher's file that names the central repository database.
        /// </summary>
        public static string DispatcherCrdConfig
        {
            get { return Path.Combine(m_dataFolder, "DispatcherCrd.cfg"); }
        }
    }
}
