/*
 * Fills a combo-box item list with clients, projects or tasks read over the shared database
 * connection. The level depends on which ids are set: a non-empty project id lists tasks,
 * otherwise a non-empty client id lists projects, otherwise clients are listed. With allowAll an
 * "all" entry carrying the matching sentinel id comes first. Rows are appended to the caller's
 * list, which is not cleared here.
 */
using System;
using System.ComponentModel;
using System.Data.SqlServerCe;
using SenseTimeTracker.Properties;
using StedySoft.SenseSDK;

namespace SenseTimeTracker.Misc
{
    public class Binder
    {
        /// <summary>
        /// allowAll adds the "all" entry and turns off the filters that hide items without tasks.
        /// considerCompletedTasks only applies when allowAll is false.
        /// </summary>
        public static void BindCombobox(BindingList<SensePanelComboItem.Item> dataSource, Guid clientId, Guid projectId, bool allowAll, bool considerCompletedTasks)
        {
            SqlCeCommand command;
            Guid allId;

            if (projectId != Guid.Empty)
            {
                // A task's shown name has its location appended unless taskTerpExportLocation
                // holds 'false'.
                command = new SqlCeCommand(@"SELECT taskId AS id, CASE taskTerpExportLocation WHEN 'false' THEN taskName ELSE taskName + ' ' + taskLocation END AS name FROM Tasks ", DatabaseManager.DbConnection);

                // Each branch ends with a WHERE condition, so the completed-task clause below can
                // start with AND. For example, all clients with one project gives "WHERE projectId
                // = @projectId".
                if (clientId == DatabaseManager.AllClientsId && projectId == DatabaseManager.AllProjectsId)
                {
                    command.CommandText += "WHERE 1=1 ";
                }
                else if (clientId == DatabaseManager.AllClientsId)
                {
                    command.CommandText += "WHERE projectId = @projectId ";
                    command.Parameters.Add("@projectId", projectId);
                }
                else if (projectId == DatabaseManager.AllProjectsId)
                {
                    command.CommandText += "JOIN Projects ON Tasks.projectId = Projects.projectId WHERE Projects.clientId = @clientId ";
                    command.Parameters.Add("@clientId", clientId);
                }
                else
                {
                    command.CommandText += "JOIN Projects ON Tasks.projectId = Projects.projectId WHERE Projects.clientId = @clientId AND Projects.projectId = @projectId ";
                    command.Parameters.Add("@clientId", clientId);
                    command.Parameters.Add("@projectId", projectId);
                }

                // Both parameters are false, so a task is dropped only when it is both completed
                // and lock-completed.
                if (!allowAll && considerCompletedTasks)
                {
                    command.CommandText += "AND (taskCompleted = @taskCompleted OR taskLockCompleted = @taskLockCompleted)";
                    command.Parameters.Add("@taskCompleted", false);
                    command.Parameters.Add("@taskLockCompleted", false);
                }

                allId = DatabaseManager.AllTasksId;
            }
            else if (clientId != Guid.Empty)
            {
                // WHERE 1=1 lets the optional clauses start with AND. A non-empty projectNumber is
                // shown in parentheses after the name.
                command = new SqlCeCommand(@"SELECT projectId AS id, CASE projectNumber WHEN '' THEN projectName ELSE projectName + ' (' + projectNumber + ')' END AS name FROM Projects WHERE 1=1 ", DatabaseManager.DbConnection);

                if (clientId != DatabaseManager.AllClientsId)
                {
                    command.CommandText += "AND clientId = @clientId";
                    command.Parameters.Add("@clientId", clientId);
                }

                if (!allowAll)
                {
                    // Without allowAll, only projects that own at least one task are listed.
                    command.CommandText += " AND projectId IN (SELECT projectId FROM Tasks)";
                }

                allId = DatabaseManager.AllProjectsId;
            }
            else
            {
                command = new SqlCeCommand(@"SELECT clientId AS id, clientName as name from Clients", DatabaseManager.DbConnection);

                if (!allowAll)
                {
                    // Without allowAll, only clients with a project that has at least one task are
                    // listed.
                    command.CommandText += " WHERE clientId IN (SELECT clientId FROM Projects WHERE projectId IN (SELECT projectId FROM Tasks))";
                }

                allId = DatabaseManager.AllClientsId;
            }

            if (allowAll)
            {
                // Added before the query rows, so the sentinel is the first entry this call adds.
                dataSource.Add(new SensePanelComboItem.Item(Resources.AllSpecifier, allId));
            }

            DatabaseManager.DbConnection.Open();

            var reader = command.ExecuteReader();

            while (reader.Read())
            {
                dataSource.Add(new SensePanelComboItem.Item(reader["name"].ToString(), new Guid(reader["id"].ToString())));
            }

            DatabaseManager.DbConnection.Close();
        }
    }
}
