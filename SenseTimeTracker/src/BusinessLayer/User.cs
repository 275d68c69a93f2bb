/*
 * Reads and writes rows of the Persons table in a SQL Server Compact database through the shared
 * DatabaseManager.DbConnection, mapping each row to a User. Users and GetUser fill User objects
 * from SELECT results. Insert, Update and Delete send single parameterised statements keyed on the
 * person's Guid. Delete first clears the person's working times and, if the plain delete fails and
 * the user agrees, removes the person's dependent rows before the person row. The IColumnSortable
 * members return fixed empty values for every user.
 */
using SenseTimeTracker.Misc;
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Windows.Forms;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;

namespace SenseTimeTracker.BusinessLayer
{
    public class User : IColumnSortable
    {
        public const string IdColumnName = "personId";
        public const string NameColumnName = "personName";
        public const string PasswordColumnName = "personPassword";
        public const string UserNameColumnName = "personUserName";
        public const string TableName = "Persons";

        /// <summary>
        /// Fixed sortable value: every user returns the same empty string here, as do the Date,
        /// Number, Description and Duration members below.
        /// </summary>
        public string Type
        {
            get
            {
                return string.Empty;
            }
        }

        public DateTime Date
        {
            get
            {
                return DateTime.MinValue;
            }
        }

        public string Number
        {
            get
            {
                return string.Empty;
            }
        }
        public string Description
        {
            get
            {
                return string.Empty;
            }
        }

        public TimeSpan Duration
        {
            get
            {
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// A new User gets a fresh Guid; the loaders below overwrite it with the stored personId.
        /// </summary>
        private Guid id = Guid.NewGuid();

        public Guid Id
        {
            get { return id; }
            set { id = value; }
        }

        private string name = string.Empty;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string userName = string.Empty;
        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        private string encryptedPassword = string.Empty;

        public string EncryptedPassword
        {
            get { return encryptedPassword; }
            set { encryptedPassword = value; }
        }

        /// <summary>
        /// Runs a fresh query on every get and returns a new list, so callers never share one list
        /// between reads.
        /// </summary>
        public static List<User> Users
        {
            get
            {
                List<User> output = new List<User>();

                SqlCeCommand command = new SqlCeCommand("SELECT personId, personName, personUserName, personPassword FROM Persons", DatabaseManager.DbConnection);

                // True when the connection was not already open; only then does this getter open
                // it and close it again in the finally block, so a connection the caller opened
                // stays open.
                bool isOpened = DatabaseManager.DbConnection.State != System.Data.ConnectionState.Open;

                if (isOpened)
                    DatabaseManager.DbConnection.Open();

                try
                {
                    SqlCeDataReader reader = command.ExecuteReader();

                    while (reader.Read())
                    {
                        // The cast to Guid requires personId to hold a Guid; a DBNull value throws
                        // InvalidCastException.
                        output.Add(new User()
                        {
                            Id = (Guid)reader[IdColumnName],
                            Name = reader[NameColumnName].ToString(),
                            UserName = reader[UserNameColumnName].ToString(),
                            EncryptedPassword = reader[PasswordColumnName].ToString()
                        });
                    }
                    reader.Dispose();
                }
                finally
                {
                    if (isOpened)
                        DatabaseManager.DbConnection.Close();
                }

                return output;
            }
        }

        /// <summary>
        /// Returns null when no Persons row has this id. Unlike Users, it opens the connection
        /// without checking its state and closes it in the finally block.
        /// </summary>
        public static User GetUser(Guid userId)
        {
            User output = null;

            SqlCeCommand command = new SqlCeCommand("SELECT personUserName, personName, personPassword FROM Persons WHERE personId=@personId", DatabaseManager.DbConnection);
            // The parameter is added under the column-name constant and carries the value bound to
            // @personId in the query.
            command.Parameters.Add(IdColumnName, userId);
            DatabaseManager.DbConnection.Open();
            try
            {
                SqlCeDataReader reader = command.ExecuteReader();

                if (reader.Read())
                {
                    output = new User()
                    {
                        Id = userId,
                        Name = reader[NameColumnName].ToString(),
                        UserName = reader[UserNameColumnName].ToString(),
                        EncryptedPassword = reader[PasswordColumnName].ToString()
                    };
                }

                reader.Dispose();
            }
            finally
            {
                DatabaseManager.DbConnection.Close();
            }

            return output;
        }

        /// <summary>
        /// Deletes this instance's row through the static overload; the object itself keeps its
        /// values.
        /// </summary>
        public void Delete()
        {
            Delete(Id);
        }

        public static void Delete(Guid personId)
        {
            // The person's working times are cleared before the Persons row is touched, and stay
            // cleared even if the user later answers No.
            WorkingTime.Clear(personId);

            SqlCeCommand command = new SqlCeCommand("DELETE FROM Persons WHERE personId=@personId", DatabaseManager.DbConnection);
            command.Parameters.Add(IdColumnName, personId);
            DatabaseManager.DbConnection.Open();

            try
            {
                command.ExecuteNonQuery();
            }
            catch
            {
                // A failed delete is taken to mean rows still point at the person. On Yes the
                // person's time cards, tasks (with the cards booked on them) and holidays go first,
                // then the person; on No the person row stays.
                if (SenseMessageBox.Show(Properties.Resources.DialogMessageRemoveAllTasksAndCards, Properties.Resources.DialogHeaderRemoveUser, StedySoft.SenseSDK.SenseMessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    command.CommandText = "DELETE FROM TimeRecords WHERE personId = @personId";
                    command.ExecuteNonQuery();
                    // Runs while the Tasks rows still exist, because the subquery reads their
                    // taskIds from Tasks; after the next statement these cards could no longer be
                    // found.
                    command.CommandText = "DELETE FROM TimeRecords WHERE taskId IN (SELECT taskId FROM Tasks WHERE personId = @personId)";
                    command.ExecuteNonQuery();
                    command.CommandText = "DELETE FROM Tasks WHERE personId = @personId";
                    command.ExecuteNonQuery();
                    command.CommandText = "DELETE FROM Holidays WHERE personId = @personId";
                    command.ExecuteNonQuery();

                    // The same command object is reused, so its @personId parameter still applies
                    // to every statement in this sequence.
                    command.CommandText = "DELETE FROM Persons WHERE personId=@personId";

                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                DatabaseManager.DbConnection.Close();
            }
        }

        /// <summary>
        /// Writes the current id, name and encrypted password as a new row; a duplicate id reaches
        /// the database as an exception from ExecuteNonQuery.
        /// </summary>
        public void Insert()
        {
            SqlCeCommand command = new SqlCeCommand("INSERT INTO Persons (personId, personName, personPassword) VALUES (@personId, @personName, @personPassword)",
                DatabaseManager.DbConnection
                );

            command.Parameters.Add(IdColumnName, id);
            command.Parameters.Add(NameColumnName, name);
            command.Parameters.Add(PasswordColumnName, encryptedPassword);

            DatabaseManager.DbConnection.Open();
            command.ExecuteNonQuery();
            DatabaseManager.DbConnection.Close();
        }

        /// <summary>
        /// Overwrites name and password of the row with this id; when no such row exists the
        /// statement affects zero rows and nothing changes.
        /// </summary>
        public void Update()
        {
            SqlCeCommand command = new SqlCeCommand(@"UPDATE Persons SET personName = @personName, personPassword = @personPassword WHERE personId = @personId",
                DatabaseManager.DbConnection
                );

            command.Parameters.Add(IdColumnName, id);
            command.Parameters.Add(NameColumnName, name);
            command.Parameters.Add(PasswordColumnName, encryptedPassword);

            DatabaseManager.DbConnection.Open();
            command.ExecuteNonQuery();
            DatabaseManager.DbConnection.Close();
        }
    }
}
