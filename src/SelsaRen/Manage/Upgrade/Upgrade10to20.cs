/*
 * Upgrades stored data in two ordered steps. First the CRD connection file is read in the old
 * encrypted format and rewritten through GenericDataContractSerializer. Then the database is
 * upgraded using the connection read back in the new format. Each step logs any exception and
 * reports failure as false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelsaRen.Common.Logging;
using SelsaRen.Manage.CentralRepositoryDatabase;
using SelsaRen.Manage.Shared;

namespace SelsaRen.Manage.Upgrade
{
    public class Upgrade10to20
    {
        public static bool Upgrade()
        {
            // Stops before the database step, because that step reads the file this one rewrites.
            if (!UpdateCRDConfig())
                return false;

            return UpgradeDatabase();
        }

        private static bool UpdateCRDConfig()
        {
            try
            {
                if (!File.Exists(Utils.DispatcherCrdConfig))
                {
                    Logger.Info("CRD configuration file doesn't exist.");
                    return false;
                }

                // Only the first connection entry is kept; an empty list makes First throw, which
                // the catch turns into false.
                var crdConfigInfo = EncryptedSerializer10.DeserializeEncrypted<SqlConnectionInfo>(Utils.DispatcherCrdConfig).First();

                var list = new List<SqlConnectionInfo>{crdConfigInfo};
                // Overwrites the original file in place with the one-element list.
                GenericDataContractSerializer.SerializeEncrypted(list, Utils.DispatcherCrdConfig);
                Logger.Info("CRD configuration updated successfully.");
                
                return true;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                return false;
            }
        }

        private static bool UpgradeDatabase()
        {
            try
            {
                var crdConfigInfo = GenericDataContractSerializer.DeserializeEncrypted<SqlConnectionInfo>(Utils.DispatcherCrdConfig).First();
                var crd = new CentralRepository(crdConfigInfo);

                // Only a repository reporting version 1 is upgraded; any other version returns
                // false with nothing changed.
                if (crd.CRDVersion != 1)
                    return false;

                // Passes the old-format decoders to Upgrade1to2 as delegates, one for each stored
                // type.
                crd.Upgrade1to2(EncryptedSerializer10.FromEncryptedByteArray<SqlConnectionInfo>, EncryptedSerializer10.FromEncryptedByteArray<JobInfo>, EncryptedSerializer10.FromEncryptedByteArray<BackupPolicy>);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                return false;
            }
        }
    }
}
