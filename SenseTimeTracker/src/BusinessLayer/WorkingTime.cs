/*
 * Maps rows of the WorkingTime table, each holding a person's daily working time from a given
 * start day on, to objects and back. WorkingTimes reads every row through the shared
 * DatabaseManager connection, while Clear, Insert and Update each run a single parameterised
 * command. Durations travel as hours in a floating-point column: written from TotalHours and read
 * back through TimeSpan.FromHours. The read path opens the connection only when it finds it
 * closed; the three writers open and close it themselves.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using SenseTimeTracker.Misc;

namespace SenseTimeTracker.BusinessLayer
{
  public class WorkingTime
  {
    public const string IdColumnName = "workingTimeId";
    public const string PersonIdColumnName = "personId";
    public const string ValidfromColumnName = "validFrom";
    public const string DailyWorkingTimeColumnName = "workingTime";
    public const string TableName = "WorkingTime";
   
    #region Members

    /// <summary>
    /// A new instance gets a fresh id, no person, today's date and the default daily time from the
    /// persisted settings, so callers only set what differs.
    /// </summary>
    private Guid id = Guid.NewGuid();
    private Guid personId = Guid.Empty;
    private DateTime validFrom = DateTime.Now.Date; 
    private TimeSpan dailyWorkingTime = Persistance.Instance.DefaultDailyWorkingTime;
    
    #endregion

    #region Properties

    public Guid Id { get { return id; } set { id = value; } }
    
    public Guid PersonId { get { return personId; } set { personId = value; } }
    
    /// <summary>
    /// Both getter and setter drop the time of day, so a value of 14:30 on some day is stored and
    /// compared as midnight of that day.
    /// </summary>
    public DateTime ValidFrom { get { return validFrom.Date; } set { validFrom = value.Date; } }
    
    public TimeSpan DailyWorkingTime { get { return dailyWorkingTime; } set { dailyWorkingTime = value; } }

    public static List<WorkingTime> WorkingTimes
    {
      get
      { 
        List<WorkingTime> workingTimeList = new List<WorkingTime>();
        // The query has no filter, so rows of all persons are returned in whatever order the
        // database yields them.
        SqlCeCommand workingTimeCommand = new SqlCeCommand(
          "SELECT " + IdColumnName + ", " + PersonIdColumnName + ", " + ValidfromColumnName + 
          ", " + DailyWorkingTimeColumnName + " FROM WorkingTime",
          Misc.DatabaseManager.DbConnection);
        // The connection is opened only if it is not already open, and closed at the end only in
        // that case, so a caller that holds it open keeps it open.
        bool openClose = Misc.DatabaseManager.DbConnection.State != ConnectionState.Open;
        if (openClose)
        {
          Misc.DatabaseManager.DbConnection.Open();
        }
        SqlCeDataReader reader = workingTimeCommand.ExecuteReader();
        while (reader.Read())
        {
          // The cast to float requires the column to come back as a 4-byte real, since an unboxing
          // cast throws for any other type; 7.5 read back gives a duration of 7 h 30 min.
          workingTimeList.Add(new WorkingTime()
          {
            Id = (Guid)reader[IdColumnName],
            PersonId = (Guid)reader[PersonIdColumnName],
            ValidFrom = (DateTime)reader[ValidfromColumnName],
            DailyWorkingTime = TimeSpan.FromHours((float)reader[DailyWorkingTimeColumnName])
          });

        }
        // The reader is disposed before the connection is closed, as a reader still open would
        // keep the connection busy.
        reader.Dispose();
        if (openClose)
          Misc.DatabaseManager.DbConnection.Close();
        return workingTimeList;
      }
    }



    #endregion

    #region Misc
    /// <summary>
    /// Deletes every working-time row of the given person; if there are none, nothing changes.
    /// </summary>
    public static void Clear(Guid personId)
    {
      SqlCeCommand deleteCommand = new SqlCeCommand(
        "DELETE FROM WorkingTime WHERE personId = @personId",
        DatabaseManager.DbConnection);
      deleteCommand.Parameters.Add(PersonIdColumnName, personId);
      // Opening here expects the shared connection to be closed, because opening an already open
      // connection throws.
      DatabaseManager.DbConnection.Open();
      deleteCommand.ExecuteScalar();
      DatabaseManager.DbConnection.Close();
    }

    public void Insert()
    {
      SqlCeCommand insertCommand = new SqlCeCommand(
        "INSERT INTO WorkingTime " +
        "(" + 
        IdColumnName + ", " + 
        PersonIdColumnName + ", " + 
        ValidfromColumnName + ", " + 
        DailyWorkingTimeColumnName + 
        ") " +
        "VALUES " +
        "(" +
        "@" + IdColumnName + ", " +
        "@" + PersonIdColumnName + ", " + 
        "@" + ValidfromColumnName + ", " + 
        "@" + DailyWorkingTimeColumnName +      
        ")",
        DatabaseManager.DbConnection);
      insertCommand.Parameters.Add(IdColumnName, Id);
      insertCommand.Parameters.Add(PersonIdColumnName, PersonId);
      insertCommand.Parameters.Add(ValidfromColumnName, ValidFrom);
      // The duration is stored as fractional hours, e.g. 8 h 15 min becomes 8.25.
      insertCommand.Parameters.Add(DailyWorkingTimeColumnName, DailyWorkingTime.TotalHours);

      DatabaseManager.DbConnection.Open();
      insertCommand.ExecuteNonQuery();
      DatabaseManager.DbConnection.Close();
    }

    /// <summary>
    /// Rewrites only the start day and the duration of the row with this Id; the person of an
    /// existing row is not changed, and an unknown Id updates no row.
    /// </summary>
    public void Update()
    {
      SqlCeCommand updateCommand = new SqlCeCommand(
        "UPDATE WorkingTime SET " +
        ValidfromColumnName + " = @" + ValidfromColumnName + " , " +  
        DailyWorkingTimeColumnName + " = @" + DailyWorkingTimeColumnName +
        "  WHERE " + IdColumnName + " = @" + IdColumnName,
        DatabaseManager.DbConnection);
      updateCommand.Parameters.Add(IdColumnName, Id);
      updateCommand.Parameters.Add(ValidfromColumnName, ValidFrom);
      updateCommand.Parameters.Add(DailyWorkingTimeColumnName, DailyWorkingTime.TotalHours);

      DatabaseManager.DbConnection.Open();
      updateCommand.ExecuteNonQuery();
      DatabaseManager.DbConnection.Close();
    }

    #endregion
  }
}
