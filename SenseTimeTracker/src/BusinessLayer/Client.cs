using System;
using System.Data.SqlServerCe;
using System.Windows.Forms;
using SenseTimeTracker.Properties;
using SenseTimeTracker.Misc;
using StedySoft.SenseSDK;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;

namespace SenseTimeTracker.BusinessLayer
{
    /// <summary>
    /// Represents a Client business object
    /// </summary>
    public class Client : IColumnSortable
    {
        /// <summary>
        /// Column name for the Clients table id column
        /// </summary>
        public const string IdColumnName = "clientId";

        /// <summary>
        /// Column name for the Clients table name column
        /// </summary>
        public const string NameColumnName = "clientName";

        /// <summary>
        /// Column name for the Clients table type column
        /// </summary>
        public const string TypeColumnName = "clientType";

        /// <summary>
        /// Table name for the clients table
        /// </summary>
        public const string TableName = "Clients";

        /// <summary>
        /// A new client gets a fresh id at creation, so Insert can run without setting one.
        /// </summary>
        private Guid id = Guid.NewGuid();
        private string name = string.Empty;
        private string type = string.Empty;

        /// <summary>
        /// Number, Date, Description and Duration return fixed empty values only to satisfy
        /// IColumnSortable; clients have none of them.
        /// </summary>
        public string Number { get { return string.Empty; } }

        public DateTime Date { get { return DateTime.MinValue; } }

        public string Description { get { return string.Empty; } }

        public TimeSpan Duration { get { return TimeSpan.Zero; } }

        /// <summary>
        /// Gets or sets the type of client
        /// </summary>
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Gets or sets the name of the client
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public Guid Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        /// <summary>
        /// Gets a List of clients from the database
        /// </summary>
        public static System.Collections.Generic.List<Client> Clients
        {
            get
            {
                System.Collections.Generic.List<Client> clients = new System.Collections.Generic.List<Client>();
                string cmdString = "SELECT " + IdColumnName + ", " + NameColumnName + ", " + TypeColumnName + " FROM " + TableName;
                SqlCeCommand cmd = new SqlCeCommand(cmdString, DatabaseManager.DbConnection);
                // The connection is opened and closed here only if it was not already open, so a
                // caller's open connection stays open.
                bool opened = DatabaseManager.DbConnection.State != System.Data.ConnectionState.Open;
                if (opened) DatabaseManager.DbConnection.Open();
                try
                {
                    SqlCeDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        clients.Add(new Client 
                        { 
                            Id = (System.Guid)reader[IdColumnName],
                            Name = reader[NameColumnName].ToString(),
                            Type = reader[TypeColumnName].ToString()
                        });
                    }
                    reader.Dispose();
                }
                finally
                {
                    if (opened) DatabaseManager.DbConnection.Close();
                }
                return clients;
            }
        }

        /// <summary>
        /// Gets a Client with ClientId from the database
        /// </summary>
        /// <returns></returns>
        public static Client GetClient(System.Guid id)
        {
            // Unlike Clients, this always opens the connection, so it must not be called while the
            // shared connection is already open.
            string cmdString = "SELECT " + NameColumnName +", "+ TypeColumnName + " FROM " + TableName + " WHERE " + IdColumnName + "=@"+IdColumnName;
            SqlCeCommand cmd = new SqlCeCommand(cmdString, DatabaseManager.DbConnection);
            cmd.Parameters.Add(IdColumnName, id);
            DatabaseManager.DbConnection.Open();

            try
            {
                SqlCeDataReader reader = cmd.ExecuteReader();
                Client client = null;
                // Returns null when no row has the given id.
                if (reader.Read())
                {
                    client = new Client
                    {
                        Id = id,
                        Name = reader[NameColumnName].ToString(),
                        Type = reader[TypeColumnName].ToString()
                    };
                }
                reader.Dispose();
                return client;
            }
            finally
            {
                DatabaseManager.DbConnection.Close();
            }
        }

        /// <summary>
        /// Save the Client to the Client table
        /// </summary>
        public void Insert()
        {
            // Insert, Update and Delete open the shared connection unconditionally; Insert closes
            // it again when the insert fails.
            string cmdString = "INSERT INTO " + TableName +
                " (" + IdColumnName + ", " + NameColumnName + ", " + TypeColumnName +
                ") VALUES (@" + IdColumnName + ", @" + NameColumnName + ", @" + TypeColumnName + ")";
            SqlCeCommand cmd = new SqlCeCommand(cmdString, DatabaseManager.DbConnection);
            cmd.Parameters.Add(IdColumnName, id);
            cmd.Parameters.Add(NameColumnName, name);
            cmd.Parameters.Add(TypeColumnName, type);
            DatabaseManager.DbConnection.Open();
            try
            {
                cmd.ExecuteNonQuery();
            }
            finally
            {
                DatabaseManager.DbConnection.Close();
            }
        }

        /// <summary>
        /// Update the Client in the Client table
        /// </summary>
        public void Update()
        {
            string cmdString = "UPDATE " + TableName + " SET " + NameColumnName + "=@" + NameColumnName + ", " + TypeColumnName + "=@" + TypeColumnName + " WHERE " + IdColumnName + "=@" + IdColumnName;
            SqlCeCommand cmd = new SqlCeCommand(cmdString, DatabaseManager.DbConnection);
            cmd.Parameters.Add(IdColumnName, id);
            cmd.Parameters.Add(NameColumnName, name);
            cmd.Parameters.Add(TypeColumnName, type);
            DatabaseManager.DbConnection.Open();
            cmd.ExecuteNonQuery();
            DatabaseManager.DbConnection.Close();
        }

        /// <summary>
        /// Delete a Client from the Clients table with clientId
        /// </summary>
        /// <param name="clientId">The Guid of the Client to delete</param>
        public static void Delete(System.Guid clientId)
        {
            // A plain delete is tried first; any exception, such as one caused by projects still
            // referring to the client, leads to the cascade prompt below.
            string cmdString = "DELETE FROM " + TableName + " WHERE " + IdColumnName + "=@" + IdColumnName;
            SqlCeCommand cmd = new SqlCeCommand(cmdString, DatabaseManager.DbConnection);
            cmd.Parameters.Add(IdColumnName, clientId);
            try
            {
                DatabaseManager.DbConnection.Open();
                cmd.ExecuteNonQuery();
            }
            catch
            {
                // The same command is reused, so its @clientId parameter applies to every
                // statement that follows.
                if (SenseMessageBox.Show(Resources.DialogMessageRemoveProjectTasksAndCards, Resources.DialogHeaderRemoveClient,
                    SenseMessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    //Remove users time records
                    cmd.CommandText = "DELETE FROM TimeRecords WHERE taskId IN (SELECT taskId FROM Tasks JOIN Projects ON Projects.projectId=Tasks.projectId WHERE Projects.clientId=@clientId)";
                    cmd.ExecuteNonQuery();
                    //Remove tasks belonging to client's projects
                    cmd.CommandText = "DELETE FROM Tasks WHERE projectId IN (SELECT projectId FROM Projects WHERE Projects.clientId=@clientId)";
                    cmd.ExecuteNonQuery();
                    //Remove client's projects
                    cmd.CommandText = "DELETE FROM Projects WHERE clientId=@clientId";
                    cmd.ExecuteNonQuery();
                    //Remove the client
                    cmd.CommandText = cmdString;
                    cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                // Closes the connection on every path, including when the user answers No.
                DatabaseManager.DbConnection.Close();
            }

            // Filters that name the removed client, or a project removed with it, go back to All.
            if (GetClient(clientId) == null)
            {
                if (Persistance.Instance.FilterForProjects.ClientFilter == clientId)
                {
                    Persistance.Instance.FilterForProjects.ClientFilter = DatabaseManager.AllClientsId;
                }
                if (Persistance.Instance.FilterForTasks.ClientFilter == clientId)
                {
                    Persistance.Instance.FilterForTasks.ClientFilter = DatabaseManager.AllClientsId;
                }
                if (Project.GetProject(Persistance.Instance.FilterForTasks.ProjectFilter) == null)
                {
                    Persistance.Instance.FilterForTasks.ProjectFilter = DatabaseManager.AllProjectsId;
                }
                Persistance.Instance.Serialize();
            }
        }
    }
}
