/*
 * Keeps one shared SQL Server Compact connection to the time-tracker database and brings its
 * schema up to date. On first use the static constructor checks the file stored in
 * Persistance.Instance.DatabaseLocation; if it is missing, it creates a new database with the
 * 1.0.0 schema in a folder under the user's Documents and stores that path. Either way it then
 * calls UpdateDatabase, which applies the upgrade steps in order. The lookup and copy helpers each
 * open the shared connection, run their command and close it again, so the connection must be
 * closed when they are called, since opening an open connection throws.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using SenseTimeTracker.Properties;

namespace SenseTimeTracker.Misc
{
  public static class DatabaseManager
  {
    public const string DatabaseName = "TimeTracker.sdf";

    /// <summary>
    /// Column widths used in the CREATE and ALTER statements below; changing one affects only new
    /// databases and the upgrade steps that use it, not columns that already exist.
    /// </summary>
    public const int MaxPersonNameLength = 50;

    public const int MaxUserNameLength = 50;
    public const int MaxUserPasswordLength = 60;

    public const int MaxClientNameLength = 30;
    public const int MaxClientTypeLength = 30;
    public const int MaxProjectNameLength = 30;
    public const int MaxProjectNumberLength = 10;
    public const int MaxProjectTypeLength = 15;
    public const int MaxTaskNameLength = 30;
    public const int MaxTaskNumberLength = 10;
    public const int MaxTaskTypeLength = 30;
    public const int MaxTaskLocationLength = 50;
    public const int MaxTaskDescriptionLength = 500;

    public const int MaxTaskDefaultDescriptionLength = 50;
    public const int MaxTimeCardDescriptionLength = 50;
    public const int MaxTimeCardDetailsLength = 500;

    /// <summary>
    /// Number and type widths are used only by the TaskCategories table built in the 1.1.0 to 1.2.0
    /// step, which the 1.5.0 to 1.6.0 step drops and rebuilds with id and name only.
    /// </summary>
    public const int MaxCategoryNameLength = 30;
    public const int MaxCategoryNumberLength = 10;
    public const int MaxCategoryTypeLength = 15;

    public const int MaxHolidayNameLength = 30;

    #region Statics
    /// <summary>
    /// Fixed ids meaning "all"; ClientName, ProjectName and TaskName return Resources.AllSpecifier
    /// for them without querying.
    /// </summary>
    private static readonly Guid allClientsId = new Guid("{99470713-5932-409d-AEC2-E412D41D66DB}");
    private static readonly Guid allProjectsId = new Guid("{36CDEAF7-3B7E-4b6d-91A7-B3EFCEF1B0F7}");
    private static readonly Guid allTasksId = new Guid("{1806D79F-3323-4ab6-9B6C-7E81E2DBD0F8}");

    /// <summary>
    /// Id of the 'Unknown' category row that the 1.5.0 to 1.6.0 step inserts and assigns to every
    /// task existing at that point.
    /// </summary>
    private static readonly Guid unknownTaskCategoryId = new Guid("{0F592B63-A91A-496f-8033-79B98411F39A}");

    /// <summary>
    /// Directory of the file holding the executing assembly's first module.
    /// </summary>
    private static readonly string applicationPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);

    public static SqlCeConnection DbConnection
    {
      get { return databaseConnection; }
    }

    public static Guid AllClientsId
    {
      get { return allClientsId; }
    }

    public static Guid AllProjectsId
    {
      get { return allProjectsId; }
    }

    public static Guid AllTasksId
    {
      get { return allTasksId; }
    }

    public static Guid UnknownTaskCategoryId
    {
      get { return unknownTaskCategoryId; }
    }

    public static string ApplicationPath
    {
      get { return applicationPath; }
    }

    #endregion

    #region Fields
    /// <summary>
    /// Assigned exactly once, in one of the two branches of the static constructor.
    /// </summary>
    private static readonly SqlCeConnection databaseConnection;
    #endregion

    static DatabaseManager()
    {
      // A stored location whose file no longer exists is not recreated at that path; it is
      // replaced by the Documents default.
      if (!File.Exists(Persistance.Instance.DatabaseLocation))
      {
        var databasePath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + Path.DirectorySeparatorChar + "SenseTimeTracker";
        Persistance.Instance.DatabaseLocation = databasePath + Path.DirectorySeparatorChar + DatabaseName;

        // Built after DatabaseLocation is updated so that the connection string points at the new
        // path.
        databaseConnection = new SqlCeConnection("DataSource=" + Persistance.Instance.DatabaseLocation);

        if (!Directory.Exists(databasePath))
          Directory.CreateDirectory(databasePath);

        // Creates the empty database file; the directory is created just before because this call
        // needs it to exist.
        new SqlCeEngine(databaseConnection.ConnectionString).CreateDatabase();

        databaseConnection.Open();

        // Tables are created in REFERENCES order: Clients before Projects, and Persons before
        // Tasks and TimeRecords, because each foreign key needs its target table to exist first.
        new SqlCeCommand("CREATE TABLE Clients (clientId uniqueidentifier PRIMARY KEY, clientName nvarchar(" + MaxClientNameLength + "), clientType nvarchar(" + MaxClientTypeLength + "))", databaseConnection).ExecuteNonQuery();
        new SqlCeCommand("CREATE TABLE Projects (projectId uniqueidentifier PRIMARY KEY, clientId uniqueidentifier REFERENCES Clients(clientId), projectName nvarchar(" + MaxProjectNameLength + "), projectNumber nvarchar(" + MaxProjectNumberLength + "), projectType nvarchar(" + MaxProjectTypeLength + "))", databaseConnection).ExecuteNonQuery();
        new SqlCeCommand("CREATE TABLE Persons (personId uniqueidentifier PRIMARY KEY, personName nvarchar(" + MaxPersonNameLength + "), personUserName nvarchar(" + MaxUserNameLength + "), personPassword nvarchar(" + MaxUserPasswordLength + "))", databaseConnection).ExecuteNonQuery();
        new SqlCeCommand("CREATE TABLE Tasks (taskId uniqueidentifier PRIMARY KEY, taskName nvarchar(" + MaxTaskNameLength + "), taskNumber nvarchar(" + MaxTaskNumberLength + "), taskType nvarchar(" + MaxTaskTypeLength + "), taskEstimate int, taskDescription ntext, taskCompleted bit, projectId uniqueidentifier REFERENCES Projects(projectId), personId uniqueidentifier REFERENCES Persons(personId))", databaseConnection).ExecuteNonQuery();
        new SqlCeCommand("CREATE TABLE TimeRecords (timeRecordId uniqueidentifier PRIMARY KEY, taskId uniqueidentifier REFERENCES Tasks(taskId), personId uniqueidentifier REFERENCES Persons(personId), description nvarchar(" + MaxTimeCardDescriptionLength + "), details ntext, timeRecordStartTime datetime, timeRecordFinalTime datetime)", databaseConnection).ExecuteNonQuery();
        // The single Version row starts at 1.0.0 so that UpdateDatabase below raises a new file
        // through every step, just as it does an old one; schema changes belong there rather than
        // here.
        new SqlCeCommand("CREATE TABLE Version (major int, minor int, build int)", databaseConnection).ExecuteNonQuery();
        new SqlCeCommand("INSERT INTO Version (major, minor, build) VALUES (1, 0, 0)", databaseConnection).ExecuteNonQuery();

        // Closed because UpdateDatabase opens the connection itself.
        databaseConnection.Close();
      }
      else
      {
        databaseConnection = new SqlCeConnection("DataSource=" + Persistance.Instance.DatabaseLocation);
      }

      // Runs on both paths, so new and existing files end at the same schema.
      UpdateDatabase();
    }

    /// <summary>
    /// Last version read or written by UpdateDatabase; if an upgrade stops early, it holds the
    /// version reached.
    /// </summary>
    private static Version version;
    public static Version CurrentVersion { get { return version; } }

    /// <summary>
    /// Each block tests for one version and sets the next one, storing it through UpdateVersion.
    /// Because each block sets the value the following block tests, one call can carry an old
    /// database through several steps: a file at 1.3.0 runs the 1.3.0, 1.4.0 and 1.5.0 blocks and
    /// ends at 1.6.0. A version that no block matches passes through unchanged. A new step goes
    /// after the last block and tests the version that block sets.
    /// </summary>
    public static void UpdateDatabase()
    {
      DbConnection.Open();

      // Read only after Open, because FromDb goes through this connection.
      version = Version.FromDb();

      // Widens taskType and personPassword to the current maximum lengths.
      if (version == new Version(1, 0, 0))
      {
        new SqlCeCommand("ALTER TABLE Tasks ALTER COLUMN taskType nvarchar(" + MaxTaskTypeLength + ")", databaseConnection).ExecuteNonQuery();
        new SqlCeCommand("ALTER TABLE Persons ALTER COLUMN personPassword nvarchar(" + MaxUserPasswordLength + ")", databaseConnection).ExecuteNonQuery();

        version = new Version(1, 1, 0);
        version.UpdateVersion();
      }

      if (version == new Version(1, 1, 0))
      {
        // The new column, the category table and the category rows are all written under this
        // transaction, which the empty-number branch rolls back.
        var transaction = databaseConnection.BeginTransaction();
        new SqlCeCommand("ALTER TABLE Tasks ADD COLUMN taskLockCompleted bit", databaseConnection, transaction).ExecuteNonQuery();
        // An added column starts out null, so existing rows are set to false explicitly.
        new SqlCeCommand("UPDATE Tasks SET taskLockCompleted = 'false'", databaseConnection, transaction).ExecuteNonQuery();
        new SqlCeCommand("CREATE TABLE TaskCategories (taskCategoryId uniqueidentifier PRIMARY KEY, taskCategoryName nvarchar(" + MaxCategoryNameLength + "), taskCategoryNumber nvarchar(" + MaxCategoryNumberLength + "), taskCategoryType nvarchar(" + MaxCategoryTypeLength + "), taskCategoryEstimate int, taskCategoryCompleted bit, taskCategoryLockCompleted bit)", databaseConnection, transaction).ExecuteNonQuery();
        var getCommand = new SqlCeCommand("SELECT * FROM Tasks", databaseConnection, transaction);
        var getTasks = getCommand.ExecuteReader();

        while (getTasks.Read())
        {
          // Categories are keyed on task number, and a null number also gives an empty string
          // here. Such a task stops the step: the reader is disposed before the rollback, the
          // connection is closed, and the method returns with the version still at 1.1.0. No later
          // step runs, and the step is tried again on the next call.
          if (String.IsNullOrEmpty(getTasks["taskNumber"].ToString()))
          {
            MessageBox.Show("Task number must not be empty!\rUnable to update database.", "Database update", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            getTasks.Dispose();
            transaction.Rollback();
            DbConnection.Close();
            return;
          }
          // A row is inserted only if no category with this number exists yet, so tasks sharing a
          // number share one category, which takes the name and type of the first such task read.
          // The estimate starts at 0 and the flags at false.
          var setCommand = new SqlCeCommand("INSERT INTO TaskCategories " +
                             "(taskCategoryId, taskCategoryName, taskCategoryNumber, taskCategoryType, taskCategoryEstimate, taskCategoryCompleted, taskCategoryLockCompleted) " +
                             "SELECT @taskCategoryId, @taskCategoryName, @taskCategoryNumber, @taskCategoryType, '0', 'false', 'false' " +
                             "WHERE @taskCategoryNumber NOT IN (SELECT taskCategoryNumber FROM TaskCategories)", DbConnection, transaction);
          // Estimate and flag parameters are added although the INSERT does not use them, so the
          // same command can be reused for the UPDATE below by changing only its text and values.
          setCommand.Parameters.Add("@taskCategoryId", Guid.NewGuid());
          setCommand.Parameters.Add("@taskCategoryName", getTasks["taskName"]);
          setCommand.Parameters.Add("@taskCategoryNumber", getTasks["taskNumber"]);
          setCommand.Parameters.Add("@taskCategoryType", getTasks["taskType"]);
          setCommand.Parameters.Add("@taskCategoryEstimate", 0);
          setCommand.Parameters.Add("@taskCategoryCompleted", false);
          setCommand.Parameters.Add("@taskCategoryLockCompleted", false);
          setCommand.ExecuteNonQuery();
          // Adds up the estimates and ORs the flags for each number. For example, two tasks
          // numbered A1 with estimates 3 and 5, one of them completed, give one category with
          // estimate 8 that is marked completed.
          setCommand.CommandText = "UPDATE TaskCategories SET taskCategoryEstimate = taskCategoryEstimate + @taskCategoryEstimate, taskCategoryCompleted = (taskCategoryCompleted | @taskCategoryCompleted), taskCategoryLockCompleted = (taskCategoryLockCompleted | @taskCategoryLockCompleted) WHERE taskCategoryNumber = @taskCategoryNumber";
          setCommand.Parameters["@taskCategoryEstimate"].Value = getTasks["taskEstimate"];
          setCommand.Parameters["@taskCategoryCompleted"].Value = getTasks["taskCompleted"];
          setCommand.Parameters["@taskCategoryLockCompleted"].Value = getTasks["taskLockCompleted"];
          setCommand.ExecuteNonQuery();
        }
        // After the commit the connection is reopened for the later steps, which run without a
        // transaction.
        transaction.Commit();
        DbConnection.Close();
        DbConnection.Open();

        version = new Version(1, 2, 0);
        version.UpdateVersion();
      }

      if (version == new Version(1, 2, 0))
      {
        // Existing tasks get a null colour.
        new SqlCeCommand("ALTER TABLE Tasks ADD COLUMN taskColor int", databaseConnection).ExecuteNonQuery();

        version = new Version(1, 3, 0);
        version.UpdateVersion();
      }

      if (version == new Version(1, 3, 0))
      {
        new SqlCeCommand("ALTER TABLE Tasks ADD COLUMN taskLocation nvarchar(" + MaxTaskLocationLength + ")", databaseConnection).ExecuteNonQuery();

        version = new Version(1, 4, 0);
        version.UpdateVersion();
      }

      if (version == new Version(1, 4, 0))
      {
        // Existing tasks get false for the new flag.
        new SqlCeCommand("ALTER TABLE Tasks ADD COLUMN taskTerpExportLocation bit", databaseConnection).ExecuteNonQuery();
        new SqlCeCommand("UPDATE Tasks SET taskTerpExportLocation = 'false'", databaseConnection).ExecuteNonQuery();

        version = new Version(1, 5, 0);
        version.UpdateVersion();
      }

      if (version == new Version(1, 5, 0))
      {
        // Adds the Holidays and WorkingTime tables and gives every person a daily working time of
        // 8.0. It also replaces TaskCategories with a table holding only the Unknown category,
        // discarding the categories built in the 1.2.0 step, then links every task to that
        // category and adds a default-description column. Unlike the 1.2.0 step, none of this runs
        // in a transaction.
        new SqlCeCommand("CREATE TABLE Holidays (holidayId uniqueidentifier PRIMARY KEY, personId uniqueidentifier REFERENCES Persons(personId), name nvarchar(" + MaxHolidayNameLength + "), type int, day int, month int, dayofweek int, count int, utilisation int, enabled bit, fixed bit)", DbConnection).ExecuteNonQuery();

        new SqlCeCommand("ALTER TABLE Persons ADD COLUMN dailyworkingtime real", databaseConnection).ExecuteNonQuery();
        new SqlCeCommand("UPDATE Persons SET dailyworkingtime = 8.0", databaseConnection).ExecuteNonQuery();

        // The table can be dropped here because nothing references it yet; Tasks gets its
        // taskCategoryId column only after the new table and its Unknown row exist.
        new SqlCeCommand("DROP TABLE TaskCategories", databaseConnection).ExecuteNonQuery();
        new SqlCeCommand("CREATE TABLE TaskCategories (taskCategoryId uniqueidentifier PRIMARY KEY, taskCategoryName nvarchar(" + MaxCategoryNameLength + "))", databaseConnection).ExecuteNonQuery();
        new SqlCeCommand("INSERT INTO TaskCategories (taskCategoryId, taskCategoryName) VALUES ('" + unknownTaskCategoryId + "', 'Unknown')", databaseConnection).ExecuteNonQuery();

        new SqlCeCommand("ALTER TABLE Tasks ADD COLUMN taskCategoryId uniqueidentifier REFERENCES TaskCategories(taskCategoryId)", databaseConnection).ExecuteNonQuery();
        new SqlCeCommand("ALTER TABLE Tasks ADD COLUMN taskDefaultDescription nvarchar(" + MaxTaskDefaultDescriptionLength + ")", databaseConnection).ExecuteNonQuery();

        // The id is written into the SQL as text in the Guid's string form.
        new SqlCeCommand("UPDATE Tasks SET taskCategoryId='" + unknownTaskCategoryId + "'", databaseConnection).ExecuteNonQuery();

        new SqlCeCommand("CREATE TABLE WorkingTime (workingTimeId uniqueidentifier PRIMARY KEY, personId uniqueidentifier REFERENCES Persons(personId), validFrom datetime, workingTime real)", DbConnection).ExecuteNonQuery();

        version = new Version(1, 6, 0);
        version.UpdateVersion();
      }

      // The early-return path in the 1.2.0 step closes the connection itself.
      DbConnection.Close();
    }

    /// <summary>
    /// If no row matches, ExecuteScalar returns null and ToString throws; that exception, and any
    /// other failure of the query, is caught and gives String.Empty. A null name also gives an
    /// empty string. The connection is closed in every case that reaches the catch.
    /// </summary>
    public static string ClientName(Guid clientId)
    {
      if (clientId == AllClientsId)
        return Resources.AllSpecifier;

      var getCommand = new SqlCeCommand("SELECT clientName FROM Clients WHERE clientId = @clientId", databaseConnection);
      getCommand.Parameters.Add("@clientId", clientId);
      DbConnection.Open();

      string name;
      try
      {
        name = getCommand.ExecuteScalar().ToString();
      }
      catch
      {
        name = String.Empty;
      }
      DbConnection.Close();
      return name;
    }

    /// <summary>
    /// Same lookup pattern as ClientName, run against Projects.
    /// </summary>
    public static string ProjectName(Guid projectId)
    {
      if (projectId == AllProjectsId)
        return Resources.AllSpecifier;

      var getCommand = new SqlCeCommand("SELECT projectName FROM Projects WHERE projectId = @projectId", databaseConnection);
      getCommand.Parameters.Add("@projectId", projectId);
      DbConnection.Open();

      string name;
      try
      {
        name = getCommand.ExecuteScalar().ToString();
      }
      catch
      {
        name = String.Empty;
      }
      DbConnection.Close();
      return name;
    }

    /// <summary>
    /// Same lookup pattern as ClientName, run against Tasks.
    /// </summary>
    public static string TaskName(Guid taskId)
    {
      if (taskId == AllTasksId)
        return Resources.AllSpecifier;

      var getCommand = new SqlCeCommand("SELECT taskName FROM Tasks WHERE taskId = @taskId", databaseConnection);
      getCommand.Parameters.Add("@taskId", taskId);
      DbConnection.Open();

      string name;
      try
      {
        name = getCommand.ExecuteScalar().ToString();
      }
      catch
      {
        name = String.Empty;
      }
      DbConnection.Close();
      return name;
    }

    /// <summary>
    /// Copies the client row under a new id with INSERT ... SELECT; the client's projects are not
    /// copied. If the old id matches no row, nothing is inserted but the new id is still returned.
    /// </summary>
    public static Guid ClientCopy(Guid oldClientId)
    {
      var newClientId = Guid.NewGuid();

      var getCommand = new SqlCeCommand("INSERT INTO Clients " +
                          "(clientId, clientName, clientType) " +
                          "SELECT @newClientId, clientName, clientType FROM Clients WHERE clientId = @oldClientId", DbConnection);
      getCommand.Parameters.Add("@newClientId", newClientId);
      getCommand.Parameters.Add("@oldClientId", oldClientId);

      DbConnection.Open();
      getCommand.ExecuteNonQuery();
      DbConnection.Close();
      return newClientId;
    }

    /// <summary>
    /// Returns an empty list when the client has no projects.
    /// </summary>
    public static List<Guid> ClientAllProjects(Guid clientId)
    {
      List<Guid> projects = new List<Guid>();
      var getCommand = new SqlCeCommand("SELECT projectId FROM Projects WHERE Projects.clientId = @clientId", databaseConnection);
      getCommand.Parameters.Add("@clientId", clientId);

      DbConnection.Open();

      var getProjectId = getCommand.ExecuteReader();

      // Each id is parsed back from the column value's string form.
      while (getProjectId.Read())
        projects.Add(new Guid(getProjectId["projectId"].ToString()));

      DbConnection.Close();

      return projects;
    }

    /// <summary>
    /// Same pattern as ClientAllProjects, listing the tasks under a project.
    /// </summary>
    public static List<Guid> ProjectAllTasks(Guid projectId)
    {
      List<Guid> tasks = new List<Guid>();
      var getCommand = new SqlCeCommand("SELECT taskId FROM Tasks WHERE Tasks.projectId = @projectId", DbConnection);
      getCommand.Parameters.Add("@projectId", projectId);

      DbConnection.Open();

      var getTaskId = getCommand.ExecuteReader();

      while (getTaskId.Read())
        tasks.Add(new Guid(getTaskId["taskId"].ToString()));

      DbConnection.Close();

      return tasks;
    }

    public static Guid TaskCopy(Guid oldTaskId, Guid? projectId = null)
    {
      var newTaskId = Guid.NewGuid();

      var getCommand = new SqlCeCommand("INSERT INTO Tasks " +
                          "(taskId, projectId, personId, taskName, taskNumber, taskType, taskDescription, taskEstimate, taskCompleted, taskLockCompleted, taskColor, taskLocation, taskTerpExportLocation, taskCategoryId) " +
                          "SELECT @newTaskId, " + (projectId == null ? String.Empty : "@") + "projectId, personId, taskName, taskNumber, taskType, taskDescription, taskEstimate, taskCompleted, taskLockCompleted, taskColor, taskLocation, taskTerpExportLocation, taskCategoryId " +
                          "FROM Tasks WHERE taskId = @oldTaskId", DbConnection);
      getCommand.Parameters.Add("@newTaskId", newTaskId);
      getCommand.Parameters.Add("@oldTaskId", oldTaskId);
      if (projectId != null) getCommand.Parameters.Add("@projectId", projectId);

      DbConnection.Open();
      getCommand.ExecuteNonQuery();
      DbConnection.Close();
      return newTaskId;
    }
  }
}
