/*
 * Maps rows of the Tasks table in a SQL Server Compact database to Task objects and back, using
 * the shared DatabaseManager.DbConnection. Reads join Tasks to Projects, so each task also carries
 * the client of its project. The Tasks list loads every row but skips estimate and colour, while
 * GetTask loads one row in full. Insert, Update, GetTask and Delete each open the shared
 * connection, run their command and close it in a finally block, so the connection must be closed
 * when they are called. Delete asks the user before it also removes the task's time records.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Drawing;
using SenseTimeTracker.Misc;

namespace SenseTimeTracker.BusinessLayer
{
    /// <summary>
    /// Holds one task in memory; only Id links it to a database row, and nothing is stored until
    /// Insert or Update runs.
    /// </summary>
    public class Task : IColumnSortable
    {
        /// <summary>
        /// These names also serve as command parameter names, so each must stay in step with both
        /// the column and the @ placeholder written in the SQL text below.
        /// </summary>
        public const string IdColumnName = "taskId";
        /// <summary>
        /// Read by column name from the joined Projects table.
        /// </summary>
        public const string ClientIdColumnName = "clientId";
        public const string ProjectIdColumnName = "projectId";
        const string completedColumnName = "taskCompleted";
        const string lockCompletedColumnName = "taskLockCompleted";
        const string terpExportLocationColumnName = "taskTerpExportLocation";
        public const string CategoryIdColumnName = "taskCategoryId";
        public const string PersonIdColumnName = "personId";
        public const string NameColumnName = "taskName";
        public const string NumberColumnName = "taskNumber"; 
        public const string TypeColumnName = "taskType";
        public const string DescriptionColumnName = "taskDescription";
        public const string DefaultDescriptionColumnName = "taskDefaultDescription";
        public const string LocationColumnName = "taskLocation";
        const string estimatedTimeColumnName = "taskEstimate";
        public const string ColorColumnName = "taskColor";
        public const string TableName = "Tasks";

        /// <summary>
        /// A new Task gets a fresh Guid, so Insert can run without setting Id; readers replace it
        /// with the stored id.
        /// </summary>
        private Guid id = Guid.NewGuid();
        /// <summary>
        /// Client and project start from the current task filter in the Persistance singleton, so a
        /// task created while a filter is active starts under that client and project. These
        /// initializers also run when readers build a Task, before the row's values replace them.
        /// </summary>
        private Guid clientId = Persistance.Instance.FilterForTasks.ClientFilter;
        private Guid projectId = Persistance.Instance.FilterForTasks.ProjectFilter;
        /// <summary>
        /// With no category chosen, Insert writes DatabaseManager.UnknownTaskCategoryId rather than
        /// an empty Guid.
        /// </summary>
        private Guid categoryId = DatabaseManager.UnknownTaskCategoryId;
        private string name = string.Empty;
        private string number = string.Empty;
        private string type = string.Empty;
        private string description = string.Empty;
        private string  defaultDescription = string.Empty;
        private string location = string.Empty;
        private bool completed = false;
        private bool lockCompleted = false;
        private bool terpExportLocation = false;
        /// <summary>
        /// Stays zero for tasks from the Tasks list, which does not select the estimate column.
        /// </summary>
        private int estimatedTime = 0;
        /// <summary>
        /// Color.Empty means no colour was set: Insert and Update write it as NULL, and GetTask
        /// turns a NULL into the active-tasks colour from settings.
        /// </summary>
        private Color color = Color.Empty;

        #region IColumnSortable Members

        /// <summary>
        /// Always returns DateTime.MinValue for Task object
        /// </summary>
        public DateTime Date { get { return DateTime.MinValue; } }

        /// <summary>
        /// Always returns 0 for Task object
        /// </summary>
        public TimeSpan Duration { get { return TimeSpan.Zero; } }
        #endregion

        #region Property Accessors

        public Guid Id { get { return id; } set { id = value; } }
        /// <summary>
        /// Tasks has no client column: readers take the client from the joined Projects row, and
        /// neither Insert nor Update writes it, so changing Client alone changes nothing stored.
        /// </summary>
        public Guid Client { get { return clientId; } set { clientId = value; } }
        public Guid Project { get { return projectId; } set { projectId = value; } }
        public string Name { get { return name; } set { name = value; } }
        public string Number { get { return number; } set { number = value; } }
        public string Type { get { return type; } set { type = value; } }
        public Guid Category { get { return categoryId; } set { categoryId = value; } }
        public string Description { get { return description; } set { description = value; } }
        public string DefaultDescription { get { return defaultDescription; } set { defaultDescription = value; } }
        public string Location { get { return location; } set { location = value; } }
        public bool Completed { get { return completed; } set { completed = value; } }
        public bool LockCompleted { get { return lockCompleted; } set { lockCompleted = value; } }
        public bool TerpExportLocation { get { return terpExportLocation; } set { terpExportLocation = value; } }
        public int EstimatedTime { get { return estimatedTime; } set { estimatedTime = value; } }
        public Color Color { get { return color; } set { color = value; } }

        #endregion

        #region DataAccess methods

        /// <summary>
        /// Return all Tasks
        /// </summary>
        public static List<Task> Tasks
        {
            get
            {
                List<Task> tasks = new List<Task>();
                // The inner join drops any task whose projectId has no matching Projects row, so
                // such tasks never appear in this list. Estimate and colour are not selected, so
                // listed tasks keep EstimatedTime 0 and Color.Empty; use GetTask when those values
                // are needed.
                var cmd = new SqlCeCommand("SELECT taskId, Projects.clientId, Projects.projectId, taskCategoryId, taskName, taskNumber, taskType, taskDescription, taskDefaultDescription, taskLocation, taskCompleted, taskLockCompleted, taskTerpExportLocation FROM Tasks INNER JOIN Projects ON Tasks.projectId = Projects.ProjectId", DatabaseManager.DbConnection);
                // A caller may already hold the shared connection open; the flag records whether
                // this getter opened it, so the finally block closes only a connection opened
                // here.
                bool reopenConnection = DatabaseManager.DbConnection.State != System.Data.ConnectionState.Open;
                if (reopenConnection) DatabaseManager.DbConnection.Open();
                try
                {
                    var reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        // Guid and bool columns are cast directly, so a NULL in any of them throws
                        // InvalidCastException; text columns go through ToString, which turns a
                        // NULL into an empty string.
                        tasks.Add(new Task
                                      {
                                          Id = (Guid)reader[IdColumnName],
                                          Client = (Guid)reader[ClientIdColumnName],
                                          Project = (Guid)reader[ProjectIdColumnName],
                                          Category = (Guid)reader[CategoryIdColumnName],
                                          Name = reader[NameColumnName].ToString(),
                                          Number = reader[NumberColumnName].ToString(),
                                          Type = reader[TypeColumnName].ToString(),
                                          Description = reader[DescriptionColumnName].ToString(),
                                          DefaultDescription = reader[DefaultDescriptionColumnName].ToString(),
                                          Location = reader[LocationColumnName].ToString(),
                                          Completed = (bool)reader[completedColumnName],
                                          LockCompleted = (bool)reader[lockCompletedColumnName],
                                          TerpExportLocation = (bool)reader[terpExportLocationColumnName],
                                      });
                    }
                    reader.Dispose();
                }
                finally
                {
                    if (reopenConnection) DatabaseManager.DbConnection.Close() ;
                }
                return tasks;
            }
        }

        /// <summary>
        /// Returns one Task object with the given id
        /// </summary>
        public static Task GetTask(Guid id)
        {
            // Stays null when no row has the given id, so callers must check the result before
            // using it.
            Task task = null;
            var cmd = new SqlCeCommand("SELECT taskNumber, taskName, taskType, taskCompleted, taskLockCompleted, taskEstimate, taskDescription, taskDefaultDescription, taskLocation, taskCategoryId, taskColor, taskTerpExportLocation, Tasks.projectId, clientId FROM Tasks INNER JOIN Projects ON Tasks.projectId = Projects.ProjectId WHERE taskId=@taskId", DatabaseManager.DbConnection);
            cmd.Parameters.Add(IdColumnName, id);
            // Unlike the Tasks getter, this opens the connection without checking its state, so
            // the connection must be closed on entry.
            DatabaseManager.DbConnection.Open();
            try
            {
                var reader = cmd.ExecuteReader();
                // Only the first matching row is read.
                if (reader.Read())
                {
                    // Guid columns are parsed from their text form here. A stored colour is the
                    // int from Color.ToArgb; for example -16776961 parses and passes through
                    // FromArgb to opaque blue (A 255, R 0, G 0, B 255). A NULL or empty value
                    // gives the active-tasks colour instead of Color.Empty, so calling Update on
                    // the returned task afterwards stores that colour explicitly.
                    task = new Task
                        {
                            Id = id,
                            Client = new Guid(reader[ClientIdColumnName].ToString()),
                            Project = new Guid(reader[ProjectIdColumnName].ToString()),
                            Category = new Guid(reader[CategoryIdColumnName].ToString()),
                            Name = reader[NameColumnName].ToString(),
                            Number = reader[NumberColumnName].ToString(),
                            Type = reader[TypeColumnName].ToString(),
                            Description = reader[DescriptionColumnName].ToString(),
                            DefaultDescription = reader[DefaultDescriptionColumnName].ToString(),
                            Location = reader[LocationColumnName].ToString(),
                            Completed = (bool)reader[completedColumnName],
                            LockCompleted = (bool)reader[lockCompletedColumnName],
                            TerpExportLocation = (bool)reader[terpExportLocationColumnName],
                            EstimatedTime = (int)reader[estimatedTimeColumnName],
                            Color = string.IsNullOrEmpty(reader[ColorColumnName].ToString()) ? Persistance.Instance.Colors.ActiveTasks.Color : Color.FromArgb(int.Parse(reader[ColorColumnName].ToString())),
                        };
                }
                reader.Dispose();
            }
            finally
            {
                DatabaseManager.DbConnection.Close();
            }
            return task;
        }

        /// <summary>
        /// Insert the current object into the Task table
        /// </summary>
        public void Insert()
        {
            // personId comes from the current user in Persistance, not from this object, and
            // clientId is absent because it follows from the project.
            var cmd = new SqlCeCommand("INSERT INTO Tasks (taskId, projectId, personId, taskName, taskNumber, taskType, taskDescription, taskDefaultDescription, taskLocation, taskTerpExportLocation, taskEstimate, taskCompleted, taskLockCompleted, taskCategoryId, taskColor) VALUES (@taskId, @projectId, @personId, @taskName, @taskNumber, @taskType, @taskDescription, @taskDefaultDescription, @taskLocation, @taskTerpExportLocation, @taskEstimate, @taskCompleted, @taskLockCompleted, @taskCategoryId,  @taskColor)", DatabaseManager.DbConnection);
            cmd.Parameters.Add(IdColumnName, id);
            cmd.Parameters.Add(ProjectIdColumnName, projectId);
            cmd.Parameters.Add(PersonIdColumnName, Persistance.Instance.UserId);
            cmd.Parameters.Add(NameColumnName, name);
            cmd.Parameters.Add(NumberColumnName, number);
            cmd.Parameters.Add(TypeColumnName, type);
            cmd.Parameters.Add(DescriptionColumnName, description);
            cmd.Parameters.Add(DefaultDescriptionColumnName, defaultDescription);
            cmd.Parameters.Add(LocationColumnName, location);
            cmd.Parameters.Add(terpExportLocationColumnName, terpExportLocation);
            cmd.Parameters.Add(estimatedTimeColumnName, estimatedTime);
            cmd.Parameters.Add(completedColumnName, completed);
            cmd.Parameters.Add(lockCompletedColumnName, lockCompleted);
            cmd.Parameters.Add(CategoryIdColumnName, categoryId);
            // A task whose colour was never set is stored as NULL, so on reload it takes the
            // settings fallback.
            cmd.Parameters.Add(ColorColumnName, color.IsEmpty ? (object)DBNull.Value : color.ToArgb());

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
        ///  Update the current object in the Task table
        /// </summary>
        public void Update()
        {
            // Rewrites every stored field except taskId and personId on the row with this id; if
            // no row matches, nothing changes and no error is raised.
            var cmd = new SqlCeCommand("UPDATE Tasks SET projectId=@projectId, taskName=@taskName, taskNumber=@taskNumber, taskType=@taskType, taskDescription=@taskDescription, taskDefaultDescription=@taskDefaultDescription, taskLocation=@taskLocation, taskTerpExportLocation=@taskTerpExportLocation, taskEstimate=@TaskEstimate, taskCompleted=@taskCompleted, taskCategoryId=@taskCategoryId, taskLockCompleted=@taskLockCompleted, taskColor=@taskColor WHERE taskId=@taskId", DatabaseManager.DbConnection);
            cmd.Parameters.Add(IdColumnName, id);
            cmd.Parameters.Add("@projectId", projectId);
            cmd.Parameters.Add("@taskName", name);
            cmd.Parameters.Add("@taskNumber", number);
            cmd.Parameters.Add("@taskType", type);
            cmd.Parameters.Add("@taskDescription", description);
            cmd.Parameters.Add("@taskDefaultDescription", defaultDescription);
            cmd.Parameters.Add("@taskLocation", location);
            cmd.Parameters.Add("@taskTerpExportLocation", terpExportLocation);
            cmd.Parameters.Add("@taskEstimate", estimatedTime);
            cmd.Parameters.Add("@taskCompleted", completed);
            cmd.Parameters.Add("@taskCategoryId", categoryId);
            cmd.Parameters.Add("@taskLockCompleted", lockCompleted);
            cmd.Parameters.Add("@taskColor", color.IsEmpty ? (object)DBNull.Value : color.ToArgb());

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
        /// Delete given Task
        /// </summary>
        public static void Delete(Guid taskId)
        {
            // The first attempt removes only the task row and leaves its time records alone.
            var cmd = new SqlCeCommand("DELETE FROM Tasks WHERE taskId = @taskId", DatabaseManager.DbConnection);
            cmd.Parameters.Add("@taskId", taskId);

            DatabaseManager.DbConnection.Open();
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch
            {
                // Any exception from the first delete leads to this prompt, whatever its cause. On
                // No nothing is deleted and the exception goes no further, so the method returns
                // normally with the task still present.
                if (StedySoft.SenseSDK.DrawingCE.SenseAPIs.SenseMessageBox.Show("Remove all records\nfor this project also?", "Remove task",
                                                                                StedySoft.SenseSDK.SenseMessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                {
                    // Time records with this taskId are removed before the task itself, reusing
                    // the same @taskId parameter; an exception from either statement propagates to
                    // the caller.
                    cmd.CommandText = "DELETE FROM TimeRecords WHERE taskId = @taskId";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "DELETE FROM Tasks WHERE taskId = @taskId";
                    cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                // The connection closes on the Yes path, the No path and the success path alike,
                // and when a statement inside the catch throws.
                DatabaseManager.DbConnection.Close();
            }
        }

        #endregion

    }
}
