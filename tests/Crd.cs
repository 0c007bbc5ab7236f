using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using SelsaRen.Manage.Shared;

namespace BackEnd.Tests
{
    /// <summary>
    /// A central repository database: the SQL Server stand-in with the CRD schema, on a free port.
    /// </summary>
    public sealed class Crd : IDisposable
    {
        private readonly StandIn m_server = new StandIn("SqlServer.exe", "src/SelsaRen/Manage/Shared/CentralRepositoryDatabase/CRD.sql");

        public SqlConnectionInfo ConnectionInfo
        {
            get
            {
                return new SqlConnectionInfo
                {
                    InstanceAddress = new SqlInstanceAddress { InstanceName = "CRD", SqlAddress = "127.0.0.1," + m_server.Port },
                    DatabaseName = "CRD",
                    UserName = "sa",
                    Password = "secret"
                };
            }
        }

        public void Dispose()
        {
            m_server.Dispose();
        }

        /// <summary>
        /// Runs a statement with one parameter, @value.
        /// </summary>
        public void Execute(string sql, object value)
        {
            using (SqlConnection connection = Open())
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddWithValue("@value", value);
                command.ExecuteNonQuery();
            }
        }

        public List<byte[]> Blobs(string table)
        {
            var blobs = new List<byte[]>();
            using (SqlConnection connection = Open())
            using (var command = new SqlCommand("SELECT Data FROM " + table, connection))
            {
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        blobs.Add((byte[])reader[0]);
                    }
                }
            }
            return blobs;
        }

        private SqlConnection Open()
        {
            var connection = new SqlConnection(string.Format("Data Source=127.0.0.1,{0};User ID=sa;Password=secret", m_server.Port));
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Writes the dispatcher's CRD configuration file that names this CRD, in the 2.0 format.
        /// </summary>
        public void WriteConfiguration(string dataFolder)
        {
            GenericDataContractSerializer.SerializeEncrypted(new List<SqlConnectionInfo> { ConnectionInfo }, Path.Combine(dataFolder, "DispatcherCrd.cfg"));
        }

        /// <summary>
        /// Encrypts an object in the 1.0 format: DataContract XML, Rijndael with the password as
        /// key and IV.
        /// </summary>
        public static byte[] Encrypt10<T>(T item)
        {
            byte[] key = new UnicodeEncoding().GetBytes("password");
            using (var stream = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(stream, new RijndaelManaged().CreateEncryptor(key, key), CryptoStreamMode.Write))
                {
                    new DataContractSerializer(typeof(T)).WriteObject(cryptoStream, item);
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Writes the configuration file in the 1.0 format: a BinaryFormatter list of 1.0 blobs.
        /// </summary>
        public void WriteConfiguration10(string dataFolder)
        {
            using (Stream stream = File.Create(Path.Combine(dataFolder, "DispatcherCrd.cfg")))
            {
                new BinaryFormatter().Serialize(stream, new List<byte[]> { Encrypt10(ConnectionInfo) });
            }
        }
    }
}
