/*
 * Maps rows of the Projects table to Project objects and back through SQL Server Compact commands
 * on the single shared connection in Misc.DatabaseManager. Static members read all projects, fetch
 * one by id, delete by id and copy a row, while Insert and Update write the current instance's
 * fields. Each method except the Projects getter opens the shared connection around its own
 * command and closes it afterwards. The getter opens and closes it only when it found it closed.
 * Deleting a project can also remove its tasks and time records and reset the persisted tasks
 * filter.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using StedySoft.SenseSDK;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;

namespace SenseTimeTracker.BusinessLayer
{
    public class Project : IColumnSortable
    {
        /// <summary>
        /// Column names used to index the data reader results; they must match the column lists
        /// written into the SELECT statements below.
        /// </summary>
        public const string IdColumnName = "projectId";
        public const string ClientIdColumnName = "clientId";
        private const string nameColumnName = "projectName";
        private const string numberColumnName = "projectNumber";
        private const string typeColumnName = "projectType";
        public const string TableName = "Projects";

        /// <summary>
        /// Each new instance gets a fresh id, so a Project built by hand can be inserted directly;
        /// rows read from the table overwrite it with the stored id.
        /// </summary>
        private Guid id = Guid.NewGuid();
        private Guid clientId = Guid.Empty;
        private string name = string.Empty;
        private string number = string.Empty;
        private string type = string.Empty;

        /// <summary>
        /// A project has no duration, date or description of its own, so these always return zero,
        /// the earliest date and an empty string.
        /// </summary>
        public TimeSpan Duration => TimeSpan.Zero;
        public DateTime Date => DateTime.MinValue;
        public string Description => string.Empty;

        public Guid Id { get => id; set => id = value; }
        public Guid ClientId { get => clientId; set => clientId = value; }
        public string Name { get => name; set => name = value; }
        public string Number { get => number; set => number = value; }
        public string Type { get => type; set => type = value; }

        /// <summary>
        /// Builds a new list on every read by querying all rows; the query has no ORDER BY, so the
        /// order is whatever the database returns.
        /// </summary>
        public static List<Project> Projects
        {
            get
            {
                List<Project> projects = new List<Project>();
                SqlCeCommand command = new SqlCeCommand("SELECT projectId, clientId, projectName, projectNumber, projectType " +
                                                        "FROM Projects", Misc.DatabaseManager.DbConnection);

                // Remembers whether the connection was closed, so the finally block closes only
                // what this getter opened and a caller that already holds the connection open
                // keeps it open.
                bool wasClosed = (Misc.DatabaseManager.DbConnection.State != System.Data.ConnectionState.Open);
                if (wasClosed) Misc.DatabaseManager.DbConnection.Open();
                try
                {
                    SqlCeDataReader reader = command.ExecuteReader();

                    while (reader.Read())
                    {
                        // The Guid casts expect both id columns to hold uniqueidentifier values;
                        // text columns go through ToString, so a NULL there becomes an empty
                        // string.
                        projects.Add(new Project()
                        {
                            Id = (Guid)reader[IdColumnName],
                            ClientId = (Guid)reader[ClientIdColumnName],
                            Name = reader[nameColumnName].ToString(),
                            Number = reader[numberColumnName].ToString(),
                            Type = reader[typeColumnName].ToString()
                        });
                    }

                    reader.Dispose();
                }
                finally
                {
                    if (wasClosed) Misc.DatabaseManager.DbConnection.Close();
                }

                return projects;
            }
        }

        /// <summary>
        /// Returns the project with the given id, or null when no row matches; the Id comes from
        /// the argument, not from the result set.
        /// </summary>
        public static Project GetProject(Guid id)
        {
            Project project = null;
            SqlCeCommand command = new SqlCeCommand("SELECT clientId, projectName, projectNumber, projectType " +
                                                    "FROM Projects WHERE projectId=@projectId", Misc.DatabaseManager.DbConnection);
            command.Parameters.Add(IdColumnName, id);
            Misc.DatabaseManager.DbConnection.Open();

            SqlCeDataReader reader = command.ExecuteReader();
            if (reader.Read())
            {
                project = new Project()
                {
                    Id = id,
                    ClientId = (Guid)reader[ClientIdColumnName],
                    Name = reader[nameColumnName].ToString(),
                    Number = reader[numberColumnName].ToString(),
                    Type = reader[typeColumnName].ToString()
                };
            }

            Misc.DatabaseManager.DbConnection.Close();

            return project;
        }

        /// <summary>
        /// Writes this instance as a new row; the finally block closes the shared connection even
        /// when the command throws.
        /// </summary>
        public void Insert()
        {
            SqlCeCommand command = new SqlCeCommand("INSERT INTO Projects (projectId, clientId, projectName, projectNumber, projectType) VALUES " +
                                                    "(@projectId, @clientId, @projectName, @projectNumber, @projectType)", Misc.DatabaseManager.DbConnection);

            // Parameters are bound by name, so their order need not follow the column list.
            command.Parameters.Add("@projectId", id);
            command.Parameters.Add("@clientId", clientId);
            command.Parameters.Add("@projectName", name);
            command.Parameters.Add("@projectType", type);
            command.Parameters.Add("@projectNumber", number);

            Misc.DatabaseManager.DbConnection.Open();
            try
            {
                command.ExecuteScalar();

            }
            finally
            {
                Misc.DatabaseManager.DbConnection.Close();
            }
        }

        /// <summary>
        /// Overwrites every column of the row whose projectId equals this instance's id; if no row
        /// matches, nothing changes and no error is raised.
        /// </summary>
        public void Update()
        {
            SqlCeCommand command = new SqlCeCommand("UPDATE Projects SET projectNumber = @projectNumber, projectName = @projectName, " +
                                                    "projectType = @projectType, clientId = @clientId WHERE projectId = @projectId", Misc.DatabaseManager.DbConnection);

            command.Parameters.Add("@projectNumber", number);
            command.Parameters.Add("@projectName", name);
            command.Parameters.Add("@projectType", type);
            command.Parameters.Add("@projectId", id);
            command.Parameters.Add("@clientId", clientId);

            Misc.DatabaseManager.DbConnection.Open();
            command.ExecuteScalar();

            Misc.DatabaseManager.DbConnection.Close();
        }

        /// <summary>
        /// Tries a plain delete first; if that throws, asks the user whether to remove the
        /// project's time records and tasks as well, and on Yes deletes them before deleting the
        /// project again. On No the project stays.
        /// </summary>
        public static void Delete(System.Guid id)
        {
            SqlCeCommand command = new SqlCeCommand("DELETE FROM Projects WHERE projectId = @projectId", Misc.DatabaseManager.DbConnection);

            command.Parameters.Add("@projectId", id);

            Misc.DatabaseManager.DbConnection.Open();

            try
            {
                command.ExecuteNonQuery();
            }
            catch
            {
                // The same command and its @projectId parameter are reused for each statement
                // below, only its text changes.
                if (SenseMessageBox.Show("Remove all tasks and records \nfor this project also?", "Remove project", SenseMessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // Time records go first because they are found through the project's tasks;
                    // deleting the tasks first would leave this subquery empty and the records
                    // behind.
                    command.CommandText = "DELETE FROM TimeRecords WHERE taskId IN (SELECT taskId FROM Tasks WHERE Tasks.projectId = @projectId)";

                    command.ExecuteNonQuery();

                    command.CommandText = "DELETE FROM Tasks WHERE projectId = @projectId";

                    command.ExecuteNonQuery();

                    command.CommandText = "DELETE FROM Projects WHERE projectId = @projectId";

                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                // Closing here matters because GetProject below opens the shared connection
                // itself.
                Misc.DatabaseManager.DbConnection.Close();
            }

            // A tasks filter that names the removed project goes back to All.
            if (Misc.Persistance.Instance.FilterForTasks.ProjectFilter == id && GetProject(id) == null)
            {
                // GetProject returning null confirms the row is really gone, so a declined removal
                // leaves the filter as it was; Serialize then saves the change.
                Misc.Persistance.Instance.FilterForTasks.ProjectFilter = Misc.DatabaseManager.AllProjectsId;
                Misc.Persistance.Instance.Serialize();
            }
        }

        public static System.Guid Copy(System.Guid oldProjectId, System.Guid? clientId = null)
        {
            System.Guid projectId = Guid.NewGuid();
            SqlCeCommand command = new SqlCeCommand("INSERT INTO Projects (projectId, clientId, projectName, projectNumber, projectType) "
                                                    + "SELECT @newProjectId, " + (clientId.HasValue ? "@" : string.Empty) + "clientId, projectName, projectNumber, projectType "
                                                    + "FROM Projects WHERE projectId = @oldProjectId", Misc.DatabaseManager.DbConnection);
            command.Parameters.Add("@newProjectId", projectId);
            command.Parameters.Add("@oldProjectId", oldProjectId);

            if (clientId.HasValue)
            {
                command.Parameters.Add("@clientid", clientId.Value);
            }

            Misc.DatabaseManager.DbConnection.Open();
            command.ExecuteScalar();

            Misc.DatabaseManager.DbConnection.Close();
            return projectId;
        }
    }
}
