using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using SelsaRen.Manage.Shared;

namespace SelsaRen.Manage.CentralRepositoryDatabase
{
    /// <summary>
    /// The central repository database (CRD): the version of its schema, and the connections,
    /// jobs and policies of the dispatcher, each kept as an encrypted blob. The schema is CRD.sql
    /// beside this file.
    /// </summary>
    public class CentralRepository
    {
        public CentralRepository(SqlConnectionInfo connectionInfo)
        {
            ConnectionInfo = connectionInfo;
        }

        public SqlConnectionInfo ConnectionInfo { get; private set; }

        /// <summary>
        /// The version of the CRD's schema and blobs.
        /// </summary>
        public int CRDVersion
        {
            get
            {
                using (SqlConnection connection = Open())
                using (var command = new SqlCommand("SELECT Version FROM CrdVersion", connection))
                {
                    return (int)command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Reads every blob of a version 1 CRD with the converter of its table, writes it back in
        /// the 2.0 format, then sets the version to 2.
        /// </summary>
        public void Upgrade1to2(Func<byte[], SqlConnectionInfo> connectionConverter, Func<byte[], JobInfo> jobConverter, Func<byte[], BackupPolicy> policyConverter)
        {
            using (SqlConnection connection = Open())
            {
                UpgradeBlobs(connection, "Connections", data => GenericDataContractSerializer.ToEncryptedByteArray(connectionConverter(data)));
                UpgradeBlobs(connection, "Jobs", data => GenericDataContractSerializer.ToEncryptedByteArray(jobConverter(data)));
                UpgradeBlobs(connection, "Policies", data => GenericDataContractSerializer.ToEncryptedByteArray(policyConverter(data)));

                using (var command = new SqlCommand("UPDATE CrdVersion SET Version = @version", connection))
                {
                    command.Parameters.AddWithValue("@version", 2);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Adds the job to the CRD's jobs.
        /// </summary>
        public void SaveJob(JobInfo job)
        {
            using (SqlConnection connection = Open())
            using (var command = new SqlCommand("INSERT INTO Jobs (Data) VALUES (@data)", connection))
            {
                command.Parameters.AddWithValue("@data", GenericDataContractSerializer.ToEncryptedByteArray(job));
                command.ExecuteNonQuery();
            }
        }

        private SqlConnection Open()
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = ConnectionInfo.InstanceAddress.SqlAddress,
                InitialCatalog = ConnectionInfo.DatabaseName,
                UserID = ConnectionInfo.UserName,
                Password = ConnectionInfo.Password
            };
            var connection = new SqlConnection(builder.ConnectionString);
            connection.Open();
            return connection;
        }

        private static void UpgradeBlobs(SqlConnection connection, string table, Func<byte[], byte[]> convert)
        {
            var blobs = new Dictionary<int, byte[]>();
            using (var command = new SqlCommand("SELECT Id, Data FROM " + table, connection))
            using (SqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    blobs.Add(reader.GetInt32(0), (byte[])reader[1]);
                }
            }

            foreach (var blob in blobs)
            {
                using (var command = new SqlCommand("UPDATE " + table + " SET Data = @data WHERE Id = @id", connection))
                {
                    command.Parameters.AddWithValue("@data", convert(blob.Value));
                    command.Parameters.AddWithValue("@id", blob.Key);
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
