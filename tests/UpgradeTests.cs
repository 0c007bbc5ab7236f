/*
 * Runs the upgrade program against a freshly started CRD and checks both the dispatcher
 * configuration file and the database contents. The main test builds the 1.0 state by hand: a
 * BinaryFormatter configuration file, CrdVersion set to 1, and one 1.0-encrypted row in each of
 * Connections, Jobs and Policies. After the run, every item must read back through the 2.0
 * decryption and the version must be 2. Exit code 0 marks a completed upgrade; 255 is expected
 * when there is nothing to upgrade or no configuration.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelsaRen.Manage.CentralRepositoryDatabase;
using SelsaRen.Manage.Shared;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The upgrade program against a CRD on the SQL Server stand-in.
    /// </summary>
    public class UpgradeTests
    {
        [Fact]
        public void UpgradesConfigurationAndCrdFrom10To20Once()
        {
            string home;
            string dataFolder = Programs.NewDataFolder(out home);
            using (var crd = new Crd())
            {
                crd.WriteConfiguration10(dataFolder);
                // The schema script leaves the CRD at version 2, as the second test shows, so it
                // is set back to 1 to look like a 1.0 repository.
                crd.Execute("UPDATE CrdVersion SET Version = @value", 1);
                var agent = new SqlInstanceAddress { InstanceName = "SQL1", SqlAddress = "sql1.example.local" };
                crd.Execute("INSERT INTO Connections (Data) VALUES (@value)", Crd.Encrypt10(new SqlConnectionInfo { InstanceAddress = agent, DatabaseName = "master" }));
                crd.Execute("INSERT INTO Jobs (Data) VALUES (@value)", Crd.Encrypt10(new JobInfo
                {
                    InstanceAddress = agent,
                    Command = new BackupCommand { Database = new DatabaseInfo { Name = "Sales", Address = agent }, Destinations = new[] { "/b/Sales.bak" } },
                    Schedule = new OneTimeSchedule(new System.DateTime(2030, 1, 1))
                }));
                crd.Execute("INSERT INTO Policies (Data) VALUES (@value)", Crd.Encrypt10(new BackupPolicy { Name = "Nightly", Command = new BackupCommand { BackupType = BackupType.Full } }));

                // A single run must convert the configuration file and all three tables.
                Assert.Equal(0, Programs.Run(Programs.Upgrade, home).ExitCode);

                // The file must now decrypt in the 2.0 format and still name the same CRD address.
                string address = GenericDataContractSerializer.DeserializeEncrypted<SqlConnectionInfo>(Path.Combine(dataFolder, "DispatcherCrd.cfg")).Single().InstanceAddress.SqlAddress;
                Assert.Equal(crd.ConnectionInfo.InstanceAddress.SqlAddress, address);
                Assert.Equal("master", GenericDataContractSerializer.FromEncryptedByteArray<SqlConnectionInfo>(crd.Blobs("Connections").Single()).DatabaseName);
                JobInfo job = GenericDataContractSerializer.FromEncryptedByteArray<JobInfo>(crd.Blobs("Jobs").Single());
                Assert.Equal(new[] { "/b/Sales.bak" }, ((BackupCommand)job.Command).Destinations);
                // The one-time date must survive the conversion, and the expected description
                // fixes its printed form.
                Assert.Equal("Once on 2030-01-01 00:00:00", job.Schedule.Description);
                Assert.Equal("Nightly", GenericDataContractSerializer.FromEncryptedByteArray<BackupPolicy>(crd.Blobs("Policies").Single()).Name);
                // The version is read through the product's own repository class rather than by a
                // direct query.
                Assert.Equal(2, new CentralRepository(crd.ConnectionInfo).CRDVersion);

                // The second run finds version 2 and exits with 255, so the upgrade is applied
                // only once.
                Assert.Equal(255, Programs.Run(Programs.Upgrade, home).ExitCode);
            }
        }

        [Fact]
        public void CrdNotAtVersion1IsLeftAsItWas()
        {
            string home;
            string dataFolder = Programs.NewDataFolder(out home);
            using (var crd = new Crd())
            {
                crd.WriteConfiguration10(dataFolder);
                byte[] blob = Crd.Encrypt10(new BackupPolicy { Name = "Nightly" });
                // The row is stored in the 1.0 format while the CRD stays at the version 2 set by
                // the schema script.
                crd.Execute("INSERT INTO Policies (Data) VALUES (@value)", blob);

                Assert.Equal(255, Programs.Run(Programs.Upgrade, home).ExitCode);

                // The blob must be unchanged byte for byte, which shows the upgrade left the table
                // alone.
                Assert.Equal(blob, crd.Blobs("Policies").Single());
                Assert.Equal(2, new CentralRepository(crd.ConnectionInfo).CRDVersion);
            }
        }

        [Fact]
        public void WithoutConfigurationFails()
        {
            string home;
            // The data folder stays empty, so there is no DispatcherCrd.cfg to read.
            Programs.NewDataFolder(out home);

            Assert.Equal(255, Programs.Run(Programs.Upgrade, home).ExitCode);
        }
    }
}
