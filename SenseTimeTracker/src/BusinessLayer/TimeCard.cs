/*
 * Represents one time record row of the TimeRecords table and moves it between memory and the SQL
 * Server Compact database. A new instance takes the client, project and task currently selected in
 * Persistance.Instance, the default start and final times, a fresh GUID, and NewCard set to true.
 * GetTimeCard instead fills an instance from a stored row and clears NewCard. The data methods run
 * their command against the shared DatabaseManager.DbConnection, opening it just beforehand and
 * closing it afterward. Only the task id is stored; client and project are rebuilt from that task
 * when a record is read.
 */
namespace SenseTimeTracker.BusinessLayer {
	using System.Data.SqlServerCe;

	using System;

	using System.Data.Common;

	using SenseTimeTracker.Misc;

	/// <summary>
	/// Summary description for TimeCard.
	/// </summary>
	public class TimeCard: IColumnSortable {
		public  const String IdColumnName = "timeRecordId";
		public  const String PersonIdColumnName = "personId";
		public  const String TaskIdColumnName = "taskId";

		public const string TableName = "TimeRecords";

		#region Properties

		/// <summary>
		/// Name, Type and Number exist for the column-sorting interface, and for time cards they
		/// always return an empty string.
		/// </summary>
		public string Name {
			get {
				return string.Empty;
			}
		}

		public string Type {
			get {
				return string.Empty;
			}
		}

		public string Number {
			get {
				return string.Empty;
			}
		}

		/// <summary>
		/// Computed as final minus start, so it is negative when the final time is earlier: start
		/// 10:00 with final 09:30 gives minus 30 minutes.
		/// </summary>
		public TimeSpan Duration {
			get {
				return this.finalDateTime - this.startDateTime;
			}
		}

		public DateTime Date {
			get {
				return this.startDateTime;
			}
		}

		// created on the phone
		bool newCard = true;

		Guid id = Guid.NewGuid();
		public Guid Id {
			get { return this.id; }
			set { this.id = value; }
		}

		/// <summary>
		/// Field initializers run for each new instance, so every card copies the client, project
		/// and task that are selected at the moment it is constructed.
		/// </summary>
		Guid client = Persistance.Instance.SelectedClient;
		public Guid Client {
			get { return client; }
			set { client = value; }
		}

		Guid project = Persistance.Instance.SelectedProject;
		public Guid Project {
			get { return project; }
			set { project = value; }
		}
		
		Guid task = Persistance.Instance.SelectedTask;
		public Guid Task {
			get { return task; }
			set { task = value; }
		}

		string description = string.Empty;
		public string Description {
			get { return description; }
			set { description = value; }
		}

		string details = string.Empty;
		public string Details {
			get { return details; }
			set { details = value; }
		}

		DateTime startDateTime = Persistance.Instance.DefaultStartTime;
		public DateTime StartDateTime {
			get { return this.startDateTime; }
			set { this.startDateTime = value; }
		}
		
		DateTime finalDateTime = Persistance.Instance.DefaultFinalTime;
		public DateTime FinalDateTime {
			get { return this.finalDateTime; }
			set { this.finalDateTime = value; }
		}

		public bool NewCard {
			get { return newCard; }
			set { newCard = value; }
		}
		#endregion

		/// <summary>
		/// Returns null when no row has this id, and also when the record's task, that task's
		/// project or that project's client is missing, because all three joins are inner joins.
		/// </summary>
		public static TimeCard GetTimeCard(Guid id) {
			TimeCard timeCard = null;

			SqlCeCommand selectCmd = new SqlCeCommand("SELECT timeRecordStartTime, timeRecordFinalTime, description, details, Clients.clientId, Projects.projectId, Tasks.taskId " +
													"FROM TimeRecords JOIN Tasks ON TimeRecords.taskId = Tasks.taskId JOIN Projects ON Tasks.projectId = Projects.projectId " +  
													"JOIN Clients ON Projects.clientId = Clients.clientId WHERE timeRecordId=@timeRecordId", DatabaseManager.DbConnection);
			selectCmd.Parameters.Add("@timeRecordId", id);

			DatabaseManager.DbConnection.Open();
			try {
				  SqlCeDataReader dataReader = selectCmd.ExecuteReader();
				  if (dataReader.Read()) {
					// Only the first row is used; ToString turns a database null in description or
					// details into an empty string.
					timeCard = new TimeCard {
						Id = id,
						Client = (Guid)dataReader["clientId"],
						Project = (Guid)dataReader["projectId"],
						Task = (Guid)dataReader["taskId"],
						StartDateTime = (DateTime)dataReader["timeRecordStartTime"],
						FinalDateTime = (DateTime)dataReader["timeRecordFinalTime"],
						Description = dataReader["description"].ToString(),
						Details = dataReader["details"].ToString(),
						NewCard = false
					};
				}
				dataReader.Dispose();
			} finally {
				DatabaseManager.DbConnection.Close();
			}

			return timeCard;
		}

		/// <summary>
		/// Returns the final time of the last row, in ascending start order, that both starts and
		/// ends within today, so a later-starting record overwrites an earlier one. For example,
		/// records today from 08:00 to 10:00 and from 10:30 to 12:00 return 12:00. With no such row
		/// the default start time comes back unchanged.
		/// </summary>
		public static DateTime LatestTime() {
			DateTime date = Persistance.Instance.DefaultStartTime;

			SqlCeCommand selectCmd = new SqlCeCommand("SELECT timeRecordStartTime, timeRecordFinalTime FROM TimeRecords WHERE timeRecordFinalTime >= @today ORDER BY timeRecordStartTime ASC", DatabaseManager.DbConnection);
			selectCmd.Parameters.Add("today", date);

			DatabaseManager.DbConnection.Open();
			SqlCeDataReader dataReader = selectCmd.ExecuteReader();
			while(dataReader.Read()) {
				DateTime start = (DateTime)dataReader["timeRecordStartTime"];
				DateTime final = (DateTime)dataReader["timeRecordFinalTime"];

				// A record that starts before today or runs past midnight into tomorrow is
				// skipped, even when the SQL filter returned it.
				if (start >= DateTime.Now.Date && final < DateTime.Now.Date + TimeSpan.FromDays(1)) date = final;
			}
			DatabaseManager.DbConnection.Close();

			return date;
		}

		/// <summary>
		/// Writes the task, texts and times back to the row with this card's id. personId keeps its
		/// stored value, and client and project are not written.
		/// </summary>
		public void Update() {
			SqlCeCommand updateCmd = new SqlCeCommand("UPDATE TimeRecords SET taskId = @taskId, description = @description, details = @details, timeRecordStartTime = @timeRecordStartTime, timeRecordFinalTime = @timeRecordFinalTime " +
				"WHERE timeRecordId = @timeRecordId", DatabaseManager.DbConnection);

			updateCmd.Parameters.Add(TimeCard.IdColumnName, id);
			updateCmd.Parameters.Add("@taskId", this.task);
			updateCmd.Parameters.Add("@description", this.description);
			updateCmd.Parameters.Add("@details", this.details);
			updateCmd.Parameters.Add("@timeRecordStartTime", this.startDateTime);
			updateCmd.Parameters.Add("@timeRecordFinalTime", this.finalDateTime);

			DatabaseManager.DbConnection.Open();
			try {
				updateCmd.ExecuteNonQuery();
			} finally {
				DatabaseManager.DbConnection.Close();
			}
		}
		
		/// <summary>
		/// Adds a new row keyed by this card's id and owned by the current user from
		/// Persistance.Instance.UserId.
		/// </summary>
		public void Insert() {
			SqlCeCommand insertCmd = new SqlCeCommand("INSERT INTO TimeRecords (timeRecordId, taskId, personId, description, details, timeRecordStartTime, timeRecordFinalTime) VALUES(@timeRecordId, @taskId, @personId, @description, @details, @timeRecordStartTime, @timeRecordFinalTime)", DatabaseManager.DbConnection);

			insertCmd.Parameters.Add("@timeRecordId", id);
			insertCmd.Parameters.Add("@taskId", this.task);
			insertCmd.Parameters.Add("@personId", Persistance.Instance.UserId);
			insertCmd.Parameters.Add("@description", this.description);
			insertCmd.Parameters.Add("@details", this.details);
			insertCmd.Parameters.Add("@timeRecordStartTime", this.startDateTime);
			insertCmd.Parameters.Add("@timeRecordFinalTime", this.finalDateTime);

			DatabaseManager.DbConnection.Open();
			try {
			  insertCmd.ExecuteNonQuery();
			} finally {
				DatabaseManager.DbConnection.Close();
			}
		}

		/// <summary>
		/// An id with no matching row affects zero rows, and this method reports nothing about it.
		/// </summary>
		public static void Delete(Guid id) {
			SqlCeCommand deleteCmd = new SqlCeCommand("DELETE FROM TimeRecords WHERE timeRecordId = @timeRecordId", DatabaseManager.DbConnection);

			deleteCmd.Parameters.Add("@timeRecordId", id);

			DatabaseManager.DbConnection.Open();
			deleteCmd.ExecuteNonQuery();
			DatabaseManager.DbConnection.Close();
		}

		/// <summary>
		/// Duplicates a stored record under a new GUID with one INSERT ... SELECT, keeping its
		/// task, person, texts and times. When the old id matches no row nothing is inserted, yet
		/// the new GUID is still returned.
		/// </summary>
		public static Guid Copy(Guid oldTimeCardId) {
			Guid newTimeCardId = Guid.NewGuid();
			SqlCeCommand copyCmd = new SqlCeCommand("INSERT INTO TimeRecords (timeRecordId, taskId, personId, description, details, timeRecordStartTime, timeRecordFinalTime) " +
				"SELECT @newTimeRecordId, taskId, personId, description, details, timeRecordStartTime, timeRecordFinalTime FROM TimeRecords WHERE timeRecordId = @oldTimeRecordId", DatabaseManager.DbConnection);

			copyCmd.Parameters.Add("@newTimeRecordId", newTimeCardId);
			copyCmd.Parameters.Add("@oldTimeRecordId", oldTimeCardId);

			DatabaseManager.DbConnection.Open();
				copyCmd.ExecuteNonQuery();
			DatabaseManager.DbConnection.Close();

			return newTimeCardId;
		}
	}
}
