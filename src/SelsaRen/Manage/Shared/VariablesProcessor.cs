using System;

namespace SelsaRen.Manage.Shared
{
    /// <summary>
    /// Replaces the variables of a backup name template.
    /// </summary>
    public static class VariablesProcessor
    {
        /// <summary>
        /// Replaces %SERVER%, %DATABASE%, %BACKUPTYPE%, %DATE% (yyyyMMdd) and %TIME24H% (HHmmss).
        /// </summary>
        public static string Process(string template, DatabaseInfo database, BackupType backupType, BackupComponent backupComponent)
        {
            DateTime now = DateTime.Now;
            string type = backupComponent == BackupComponent.Files ? backupType + " Files" : backupType.ToString();
            return template
                .Replace("%SERVER%", database.Address.InstanceName)
                .Replace("%DATABASE%", database.Name)
                .Replace("%BACKUPTYPE%", type)
                .Replace("%DATE%", now.ToString("yyyyMMdd"))
                .Replace("%TIME24H%", now.ToString("HHmmss"));
        }
    }
}
