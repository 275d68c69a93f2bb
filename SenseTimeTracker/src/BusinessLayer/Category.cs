/*
 * Reads and writes the TaskCategories table through the shared DatabaseManager.DbConnection, where
 * each category is an id and a name. The static Categories getter loads every row into new
 * Category objects, and Insert and Update write the current instance's fields. The static Delete
 * removes a row by id; if that fails and the user agrees, it also removes the tasks and time
 * records that belong to the category. Insert, Update and Delete open the connection themselves
 * and close it in finally, so they expect it to be closed on entry, while the getter leaves an
 * already open connection open.
 */
using System;
using System.Data.SqlServerCe;
using System.Collections.Generic;
using System.Windows.Forms;
using StedySoft.SenseSDK;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;
using SenseTimeTracker.Misc;
using SenseTimeTracker.Properties;

namespace SenseTimeTracker.BusinessLayer
{
    public class Category : IColumnSortable
    {
        /// <summary>
        /// Builds a fresh list on each access, with one Category per row in the order the reader
        /// returns them; an empty table gives an empty list, not null.
        /// </summary>
        public static List<Category> Categories
        {
            get
            {
                var categories = new List<Category>();
                var selectCommand = new SqlCeCommand("SELECT taskCategoryId, taskCategoryName FROM TaskCategories",
                                                     DatabaseManager.DbConnection);
                // Remembers whether this getter opened the connection, so a caller that already
                // holds it open does not have it closed underneath it.
                var closeConnection = (DatabaseManager.DbConnection.State != System.Data.ConnectionState.Open);

                if (closeConnection) DatabaseManager.DbConnection.Open();

                try
                {
                    using (var dataReader = selectCommand.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            var category = new Category
                            {
                                Id = (Guid)dataReader[IdColumnName],
                                Name = dataReader[NameColumnName].ToString()
                            };
                            categories.Add(category);
                        }
                    }
                }
                finally
                {
                    if (closeConnection)
                        DatabaseManager.DbConnection.Close();
                }

                return categories;
            }
        }

        /// <summary>
        /// The column and table names match the SQL strings below, and the column names also serve
        /// as parameter names for the commands.
        /// </summary>
        public const string IdColumnName = "taskCategoryId";
        public const string NameColumnName = "taskCategoryName";
        public const string TableName = "TaskCategories";

        private string name;
        private Guid id;

        /// <summary>
        /// Type, Number, Duration, Description and Date return the same fixed value for every
        /// category, so only Name and Id tell categories apart.
        /// </summary>
        public string Type
        {
            get { return string.Empty; }
        }

        public string Number
        {
            get { return string.Empty; }
        }

        public TimeSpan Duration
        {
            get { return TimeSpan.Zero; }
        }

        public string Description
        {
            get { return string.Empty; }
        }

        public DateTime Date
        {
            get { return DateTime.MinValue; }
        }


        public string Name
        {
            get 
            {
                // The reserved unknown category always shows the localized resource text, whatever
                // name is stored for it, while the setter still stores the given value.
                if (id == DatabaseManager.UnknownTaskCategoryId)
                {
                    return Resources.UndefinedTaskCategory;
                }
                return name; 
            }
            set
            {
                name = value;
            }
        }

        public Guid Id
        {
            get { return id; }
            set { id = value; }
        }

        public static void Delete(Guid id)
        {
            var deleteCommand = new SqlCeCommand("DELETE FROM TaskCategories WHERE taskCategoryId = @taskCategoryId", DatabaseManager.DbConnection);
            deleteCommand.Parameters.Add(IdColumnName, id);

            try
            {
                DatabaseManager.DbConnection.Open();
                deleteCommand.ExecuteNonQuery();
            }
            catch
            {
                // Possible reason: category is referenced by one or several entries in Tasks table
                var dialogResult = SenseMessageBox.Show(Resources.DialogMessageCategoryRemoveTasksAlso, Resources.DialogHeaderRemoveCategory, SenseMessageBoxButtons.YesNo);

                // Any exception from opening the connection or from the first delete reaches this
                // prompt; answering No leaves every row as it was.
                if (dialogResult == DialogResult.Yes)
                {
                    // The same command is reused, so its parameters now hold both the earlier id
                    // parameter and this one, with the same value.
                    deleteCommand.Parameters.Add("categoryId", id);

                    // Remove time records before removing the parent task
                    deleteCommand.CommandText = @"DELETE FROM TimeRecords WHERE taskId IN (SELECT taskId FROM Tasks WHERE Tasks.taskCategoryId = @categoryId)";
                    deleteCommand.ExecuteNonQuery();

                    // Remove the tasks of the category
                    deleteCommand.CommandText = @"DELETE FROM Tasks WHERE Tasks.taskCategoryId = @categoryId";
                    deleteCommand.ExecuteNonQuery();

                    // Remove the category
                    deleteCommand.CommandText = @"DELETE FROM TaskCategories WHERE taskCategoryId = @categoryId";
                    // Repeats the original category delete now that none of its tasks remain.
                    deleteCommand.ExecuteNonQuery();
                }
            }
            finally
            {
                DatabaseManager.DbConnection.Close();
            }
        }

        /// <summary>
        /// Expects Id to be set already; a duplicate Id makes the insert throw, and the connection
        /// is closed again.
        /// </summary>
        public void Insert()
        {
            var insertCommand = new SqlCeCommand("INSERT INTO TaskCategories (taskCategoryId, taskCategoryName) VALUES (@taskCategoryId, @taskCategoryName)",
                                                     DatabaseManager.DbConnection);

            insertCommand.Parameters.Add(IdColumnName, id);
            insertCommand.Parameters.Add(NameColumnName, name);

            DatabaseManager.DbConnection.Open();
            try
            {
                // ExecuteScalar runs the INSERT, and its return value is not used.
                insertCommand.ExecuteScalar();
            }
            finally
            {
                DatabaseManager.DbConnection.Close();
            }
        }

        internal void Update()
        {
            var updateCommand = new SqlCeCommand("UPDATE TaskCategories SET taskCategoryName = @taskCategoryName WHERE taskCategoryId = @taskCategoryId",
                                                     DatabaseManager.DbConnection);

            updateCommand.Parameters.Add(IdColumnName, id);
            updateCommand.Parameters.Add(NameColumnName, name);

            DatabaseManager.DbConnection.Open();
            try
            {
                // An id with no matching row updates nothing and raises no error.
                updateCommand.ExecuteNonQuery();
            }
            finally
            {
                DatabaseManager.DbConnection.Close();
            }
        }
    }
}
