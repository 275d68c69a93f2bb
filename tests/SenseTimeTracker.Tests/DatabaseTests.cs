/*
 * Checks database versions. A fresh database must be at 1.6.0 with the unknown task category, and
 * a database built with the 1.0.0 tables must be upgraded in place. For the upgrade, the program's
 * files are copied into a temporary folder, and a 1.0.0 database and a settings file pointing at
 * it are written there. The copy is then run in a separate application domain, whose static state
 * starts fresh. A delegate runs inside that domain, joins what it reads into one string and leaves
 * it in the domain's data, and Upgrade returns that string.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.Misc;
using Xunit;
using Version = SenseTimeTracker.Misc.Version;

namespace SenseTimeTracker.Tests
{
    public class DatabaseTests
    {
        public DatabaseTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void ANewDatabaseIsCreatedAtVersionOneAndUpgradedToOneSix()
        {
            Assert.True(File.Exists(Persistance.Instance.DatabaseLocation));
            // Version.FromDb is called with the connection opened here. The connection is closed
            // in finally because other helpers open it themselves.
            DatabaseManager.DbConnection.Open();
            try
            {
                Assert.Equal(new Version(1, 6, 0), Version.FromDb());
            }
            finally
            {
                DatabaseManager.DbConnection.Close();
            }
            Assert.Equal(new Version(1, 6, 0), DatabaseManager.CurrentVersion);
            // The 1.6 step made the unknown category, which new tasks start in.
            Assert.Equal("Unknown", Category.Categories.Single(c => c.Id == DatabaseManager.UnknownTaskCategoryId).Name);
            Assert.Equal(DatabaseManager.UnknownTaskCategoryId, new Task().Category);
        }

        /// <summary>
        /// A static field, because the delegates run in another domain and cannot capture locals;
        /// both the SQL and the readers use this id.
        /// </summary>
        private static readonly Guid OldTask = new Guid("6b0b8f7e-5a3c-4a4e-9d55-3f0e8a1c2b11");

        [Fact]
        public void AnOldDatabaseIsUpgradedWithItsData()
        {
            // The fields are version, name, estimate and completed, then LockCompleted and
            // TerpExportLocation, which are False for this task, then category and project name.
            // The task number T9 lets the upgrade run through.
            Assert.Equal("1.6.0;Old task;7;True;False;False;" + DatabaseManager.UnknownTaskCategoryId + ";Old project", Upgrade("T9", ReadUpgradedTask));

            // A task without a number stops the upgrade at 1.1.0, and the connection is closed
            // for the program's later use.
            Assert.Equal("1.1.0;Closed;1", Upgrade("", ReadStoppedUpgrade));

            // Versions compare with null, and a copy keeps the components that are not stored.
            Assert.True(new Version(1, 1, 0) != null);
            Assert.False(new Version(1, 1, 0).Equals((Version)null));
            // CompareTo with null gives 1, so any version sorts after null.
            Assert.Equal(1, new Version(1, 1, 0).CompareTo((object)null));
            Assert.Equal(new Version(1, 1, 0), (Version)new Version(1, 1, 0).Clone());
        }

        /// <summary>Reads the result of starting a copy of the program on a database as version 1.0.0 left it.</summary>
        private static string Upgrade(string taskNumber, CrossAppDomainDelegate read)
        {
            // Each call gets a fresh folder named by a new GUID, so the two calls share no files.
            string folder = Path.Combine(Path.GetTempPath(), "sensetimetracker-upgrade-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Every file beside the program's assembly is copied except the settings file, which
            // is written below to point at the old database.
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(typeof(DatabaseManager).Assembly.Location)))
                if (Path.GetFileName(file) != "TimeTracker.xml")
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            string database = Path.Combine(folder, "old.sdf");
            new SqlCeEngine("DataSource=" + database).CreateDatabase();
            var connection = new SqlCeConnection("DataSource=" + database);
            connection.Open();
            // This is the 1.0.0 schema: tables without the columns later steps add, a Version row
            // of 1, 0, 0, and one client, project, person and task.
            foreach (string sql in new[]
            {
                "CREATE TABLE Clients (clientId uniqueidentifier PRIMARY KEY, clientName nvarchar(30), clientType nvarchar(30))",
                "CREATE TABLE Projects (projectId uniqueidentifier PRIMARY KEY, clientId uniqueidentifier REFERENCES Clients(clientId), projectName nvarchar(30), projectNumber nvarchar(10), projectType nvarchar(15))",
                "CREATE TABLE Persons (personId uniqueidentifier PRIMARY KEY, personName nvarchar(50), personUserName nvarchar(50), personPassword nvarchar(30))",
                "CREATE TABLE Tasks (taskId uniqueidentifier PRIMARY KEY, taskName nvarchar(30), taskNumber nvarchar(10), taskType nvarchar(15), taskEstimate int, taskDescription ntext, taskCompleted bit, projectId uniqueidentifier REFERENCES Projects(projectId), personId uniqueidentifier REFERENCES Persons(personId))",
                "CREATE TABLE TimeRecords (timeRecordId uniqueidentifier PRIMARY KEY, taskId uniqueidentifier REFERENCES Tasks(taskId), personId uniqueidentifier REFERENCES Persons(personId), description nvarchar(50), details ntext, timeRecordStartTime datetime, timeRecordFinalTime datetime)",
                "CREATE TABLE Version (major int, minor int, build int)",
                "INSERT INTO Version (major, minor, build) VALUES (1, 0, 0)",
                "INSERT INTO Clients (clientId, clientName, clientType) VALUES ('1b0b8f7e-5a3c-4a4e-9d55-3f0e8a1c2b11', 'Old client', '')",
                "INSERT INTO Projects (projectId, clientId, projectName, projectNumber, projectType) VALUES ('2b0b8f7e-5a3c-4a4e-9d55-3f0e8a1c2b11', '1b0b8f7e-5a3c-4a4e-9d55-3f0e8a1c2b11', 'Old project', 'P9', '')",
                "INSERT INTO Persons (personId, personName, personPassword) VALUES ('3b0b8f7e-5a3c-4a4e-9d55-3f0e8a1c2b11', 'old user', '')",
                "INSERT INTO Tasks (taskId, taskName, taskNumber, taskType, taskEstimate, taskCompleted, projectId, personId) VALUES ('" + OldTask + "', 'Old task', '" + taskNumber + "', 'dev', 7, 1, '2b0b8f7e-5a3c-4a4e-9d55-3f0e8a1c2b11', '3b0b8f7e-5a3c-4a4e-9d55-3f0e8a1c2b11')",
            })
                new SqlCeCommand(sql, connection).ExecuteNonQuery();
            connection.Close();
            // The settings file names the old database, so the copy opens it instead of the test
            // database.
            File.WriteAllText(Path.Combine(folder, "TimeTracker.xml"), "<TimeTracker><Database>" + database + "</Database></TimeTracker>");

            // With ApplicationBase set to the copied folder, the new domain loads the copied
            // assemblies and finds the settings file written there.
            AppDomain program = AppDomain.CreateDomain("upgrade", null, new AppDomainSetup { ApplicationBase = folder });
            try
            {
                program.DoCallBack(read);
                // The delegate's result comes back through the domain data slot named task.
                return (string)program.GetData("task");
            }
            finally
            {
                // The copy's domain stays loaded: under Mono, unloading a domain that showed a box
                // shuts GDI+ down for the whole process.
                Directory.Delete(folder, true);
            }
        }

        private static void ReadUpgradedTask()
        {
            // Runs in the upgrade domain; the values are joined with semicolons in the order the
            // first assertion expects.
            Task task = Task.GetTask(OldTask);
            AppDomain.CurrentDomain.SetData("task", string.Join(";", DatabaseManager.CurrentVersion, task.Name, task.EstimatedTime, task.Completed,
                task.LockCompleted, task.TerpExportLocation, task.Category, DatabaseManager.ProjectName(task.Project)));
        }

        private static void ReadStoppedUpgrade()
        {
            // An OK handler is ready for a message box during the calls below.
            using (new Dialogs(Dialogs.Press(DialogResult.OK)))
            {
                // The state is read before Data.Count runs, because Data.Count opens and closes
                // the connection itself.
                System.Data.ConnectionState state = DatabaseManager.DbConnection.State;
                AppDomain.CurrentDomain.SetData("task", string.Join(";", DatabaseManager.CurrentVersion, state,
                    Data.Count("SELECT COUNT(*) FROM Tasks WHERE taskId = @id", OldTask)));
            }
        }
    }
}
