/*
 * Keeps the application's settings in one lazily created object that is loaded from
 * TimeTracker.xml beside the executable the first time Instance is read, and written back by
 * Serialize. Most setters of plain values call Serialize at once, so each such change rewrites the
 * whole file. The setters of the sorting, filter and colour objects do not, so changes to them are
 * saved only when some later setter or an explicit Serialize call writes the file. While
 * Deserialize runs, preventSerialization is set, so the setters that XmlSerializer calls to fill
 * the object do not write to the file being read. The stored user id is checked against the
 * database once, the first time UserId is read.
 */
using System;
using LansaVan.Misc;
using SenseTimeTracker.BusinessLayer;
using System.Xml.Serialization;
using System.IO;
using SenseTimeTracker.TimeCards;

namespace SenseTimeTracker.Misc
{
    [XmlRoot("TimeTracker")]
    public class Persistance
    {
        /// <summary>
        /// Directory of the first module of the executing assembly, with a trailing separator so
        /// that configFile can be appended directly.
        /// </summary>
        static readonly String applicationPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + Path.DirectorySeparatorChar;
        const string configFile = "TimeTracker.xml";
        /// <summary>
        /// Null until Instance is first read; after that it is the object that every caller of
        /// Instance shares.
        /// </summary>
        static Persistance instance;
        /// <summary>
        /// While true, Serialize returns without writing. Deserialize sets it while the serializer
        /// fills a new object, because that fill goes through the same setters that call Serialize.
        /// </summary>
        static bool preventSerialization;

        /// <summary>
        /// Set once the UserId getter has checked a non-empty id against the database; from then on
        /// the getter returns the cached id without querying. Setting UserId does not clear it.
        /// </summary>
        bool userIdProved;

        Colors colors = new Colors();
        Sorting clientsSorting = new Sorting();
        Sorting categoriesSorting = new Sorting();
        Sorting holidaysSorting = new Sorting();
        Sorting projectsSorting = new Sorting();
        Sorting tasksSorting = new Sorting();
        Sorting usersSorting = new Sorting();
        /// <summary>
        /// DateTime.Parse of a bare time gives today's date at that time; only the time of day is
        /// written to the file.
        /// </summary>
        DateTime defaultFinalTime = DateTime.Parse("17:00");
        DateTime defaultStartTime = DateTime.Parse("9:00");
        TimeSpan defaultDailyWorkingTime = TimeSpan.FromHours(8);
        SenseTimeTracker.Export.ExportForm.ExportType exportType;
        SenseTimeTracker.Export.ExportForm.ExportPeriod exportPeriod;
        /// <summary>
        /// Time cards default to sorting by date, while every other Sorting defaults to the Name
        /// column.
        /// </summary>
        Sorting timeCardsSorting = new Sorting() { Column = SortColumn.Date };
        ReportType reportType;

        /// <summary>
        /// Guid.Empty stands for no current user; the UserId getter skips the database check for
        /// it.
        /// </summary>
        Guid userId = Guid.Empty;
        Guid selectedClient = DatabaseManager.AllClientsId;
        Guid selectedProject = DatabaseManager.AllProjectsId;
        Guid selectedTask = DatabaseManager.AllTasksId;
        Guid selectedNewClient = DatabaseManager.AllClientsId;
        Guid selectedNewProject = DatabaseManager.AllProjectsId;
        Guid selectedNewTask = DatabaseManager.AllTasksId;

        /// <summary>
        /// Default database path is a SenseTimeTracker folder under My Documents plus
        /// DatabaseManager.DatabaseName; a Database element in the file replaces it.
        /// </summary>
        string databaseLocation = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + Path.DirectorySeparatorChar + "SenseTimeTracker" + Path.DirectorySeparatorChar + DatabaseManager.DatabaseName;
        string backupDatabaseLocation = string.Empty;

        TimeCardFilter filterForTimeCards = new TimeCardFilter();

        ProjectFilter filterForProjects = new ProjectFilter();

        TaskFilter filterForTasks = new TaskFilter();

        /// <summary>
        /// Private, so outside code reaches the shared object only through Instance; Deserialize
        /// creates the defaults object here.
        /// </summary>
        private Persistance()
        {
        }

        public static Persistance Instance
        {
            get
            {
                // The first read loads from disk, or builds defaults. Later reads return the same
                // object without touching the file.
                if (instance == null)
                {
                    instance = Deserialize();
                }

                return instance;
            }
        }

        [XmlElement("FilterForTimeCards")]
        public TimeCardFilter FilterForTimeCards
        {
            get { return this.filterForTimeCards; }
            set { this.filterForTimeCards = value; }
        }

        [XmlElement("FilterForProjects")]
        public ProjectFilter FilterForProjects
        {
            get { return this.filterForProjects; }
            set { this.filterForProjects = value; }
        }

        [XmlElement("FilterForTasks")]
        public TaskFilter FilterForTasks
        {
            get { return this.filterForTasks; }
            set { this.filterForTasks = value; }
        }

        [XmlElement("ReportType")]
        public ReportType ReportType
        {
            get { return this.reportType; }
            // Writes the whole settings file straight after storing the value.
            set { reportType = value; Serialize(); }
        }
        [XmlIgnore]
        public DateTime DefaultFinalTime
        {
            get { return this.defaultFinalTime; }
            set { defaultFinalTime = value; Serialize(); }
        }

        [XmlAttribute("DefaultFinalTime")]
        public string DefaultFinalTimeAsString
        {
            // Only the time of day is stored; for example, 17:00 on any date is written as
            // "17:00:00".
            get { return this.defaultFinalTime.TimeOfDay.ToString(); }
            // Adds the parsed time to today's date, so "09:30:00" read on any day gives today at
            // 09:30. This setter does not call Serialize, so loading does not write the file. Text
            // that TimeSpan.Parse rejects makes the load fail, and Deserialize then resets the
            // file.
            set { this.defaultFinalTime = DateTime.Now.Date + TimeSpan.Parse(value); }
        }
        [XmlIgnore]
        public DateTime DefaultStartTime
        {
            get { return this.defaultStartTime; }
            set { defaultStartTime = value; Serialize(); }
        }

        [XmlAttribute("DefaultStartTime")]
        public string DefaultStartTimeAsString
        {
            get { return this.defaultStartTime.TimeOfDay.ToString(); }
            set { this.defaultStartTime = DateTime.Now.Date + TimeSpan.Parse(value); }
        }
        [XmlIgnore]
        public TimeSpan DefaultDailyWorkingTime
        {
            get { return this.defaultDailyWorkingTime; }
            set { defaultDailyWorkingTime = value; Serialize(); }
        }

        [XmlAttribute("DefaultDailyWorkingTime")]
        public double DefaultDailyWorkingTimeAsDouble
        {
            // Stored as fractional hours; 8 hours is written as 8, and 7.5 read back gives 7 hours
            // 30 minutes.
            get { return this.defaultDailyWorkingTime.TotalHours; }
            set { this.defaultDailyWorkingTime = TimeSpan.FromHours(value); }
        }

        [XmlElement("SelectedClient")]
        public Guid SelectedClient
        {
            get { return this.selectedClient; }
            // Each Selected* setter rewrites the settings file.
            set { this.selectedClient = value; Serialize(); }
        }

        [XmlElement("SelectedProject")]
        public Guid SelectedProject
        {
            get { return this.selectedProject; }
            set { this.selectedProject = value; Serialize(); }
        }

        [XmlElement("SelectedTask")]
        public Guid SelectedTask
        {
            get { return this.selectedTask; }
            set { this.selectedTask = value; Serialize(); }
        }

        [XmlElement("SelectedNewTask")]
        public Guid SelectedNewTask
        {
            get { return this.selectedNewTask; }
            set { this.selectedNewTask = value; Serialize(); }
        }

        [XmlElement("SelectedNewClient")]
        public Guid SelectedNewClient
        {
            get { return this.selectedNewClient; }
            set { this.selectedNewClient = value; Serialize(); }
        }

        [XmlElement("SelectedNewProject")]
        public Guid SelectedNewProject
        {
            get { return this.selectedNewProject; }
            set { this.selectedNewProject = value; Serialize(); }
        }

        /// <summary>
        /// The sorting setters do not serialize. Changes made through the returned Sorting object
        /// are saved only when the file is next written for some other reason.
        /// </summary>
        [XmlElement("UsersSorting")]
        public Sorting UsersSorting
        {
            get { return usersSorting; }
            set { usersSorting = value; }
        }

        [XmlElement("ClientsSorting")]
        public Sorting ClientsSorting
        {
            get { return clientsSorting; }
            set { clientsSorting = value; }
        }

        [XmlElement("CategoriesSorting")]
        public Sorting CategoriesSorting
        {
            get { return categoriesSorting; }
            set { categoriesSorting = value; }
        }

        [XmlElement("HolidaysSorting")]
        public Sorting HolidaysSorting
        {
            get { return holidaysSorting; }
            set { holidaysSorting = value; }
        }

        [XmlElement("ProjectsSorting")]
        public Sorting ProjectsSorting
        {
            get { return projectsSorting; }
            set { projectsSorting = value; }
        }

        [XmlElement("TasksSorting")]
        public Sorting TasksSorting
        {
            get { return tasksSorting; }
            set { tasksSorting = value; }
        }

        /// <summary>
        /// The XML element name, not the property name, is what existing files are matched against
        /// when they are read.
        /// </summary>
        [XmlElement("TimeCardsSorting")]
        public Sorting TimeRecordsSorting
        {
            get { return timeCardsSorting; }
            set { timeCardsSorting = value; }
        }

        [XmlElement("Database")]
        public string DatabaseLocation
        {
            get { return this.databaseLocation; }
            set { this.databaseLocation = value; Serialize(); }
        }

        [XmlElement("BackupDatabase")]
        public string BackupDatabaseLocation
        {
            get { return this.backupDatabaseLocation; }
            set { this.backupDatabaseLocation = value; Serialize(); }
        }

        [XmlAttribute("ExportType")]
        public Export.ExportForm.ExportType ExportType
        {
            get { return this.exportType; }
            set { exportType = value; Serialize(); }
        }

        [XmlAttribute("ExportPeriod")]
        public Export.ExportForm.ExportPeriod ExportPeriod
        {
            get { return this.exportPeriod; }
            set { exportPeriod = value; Serialize(); }
        }

        [XmlElement("Colors")]
        public Colors Colors
        {
            get { return this.colors; }
            set { this.colors = value; }
        }

        /// <summary>
        /// Returns the stored user only if that user still exists in the database. Otherwise it
        /// returns Guid.Empty, and that reset is kept in memory only, because the getter does not
        /// call Serialize.
        /// </summary>
        [XmlElement("CurrentUser")]
        public Guid UserId
        {
            get
            {
                //check if user is still in db
                if (!userIdProved)
                {
                    if (userId != Guid.Empty)
                    {
                        User user = User.GetUser(userId);
                        // If GetUser finds nothing, the query below runs with Guid.Empty. The id
                        // survives only if both GetUser and the Persons table know it.
                        userId = user != null ? user.Id : Guid.Empty;

                        System.Data.SqlServerCe.SqlCeCommand selectCommand = new System.Data.SqlServerCe.SqlCeCommand("SELECT personId FROM Persons WHERE personId = @personId", DatabaseManager.DbConnection);
                        selectCommand.Parameters.Add("@personId", userId);
                        // The connection is opened and closed around this one query; it must be
                        // closed when the getter is entered, and is closed again on an exception.
                        DatabaseManager.DbConnection.Open();
                        object userIdFromDatabaseObj;
                        try
                        {
                            userIdFromDatabaseObj = selectCommand.ExecuteScalar();
                        }
                        finally
                        {
                            DatabaseManager.DbConnection.Close();
                        }
                        // ExecuteScalar returns null when no row matches, and any non-Guid result
                        // also maps to Guid.Empty.
                        userId = (userIdFromDatabaseObj is Guid) ? (Guid)userIdFromDatabaseObj : Guid.Empty;

                        // Set only after a check has actually run, so an empty id leaves the flag
                        // clear and a non-empty id set later is still checked on its first read.
                        userIdProved = true;
                    }
                }

                return this.userId;
            }

            // Stores the new id and writes the file. It does not reset userIdProved, so a new id
            // set after a check is not checked against the database.
            set { this.userId = value; Serialize(); }
        }

        /// <summary>
        /// Writes every public, non-ignored property to the config file, replacing its contents.
        /// The writer is closed even if serialization throws, but the exception still reaches the
        /// caller, which is usually a property setter.
        /// </summary>
        public void Serialize()
        {
            if (!preventSerialization)
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(Persistance));
                TextWriter textWriter = new StreamWriter(applicationPath + configFile);
                try
                {
                    xmlSerializer.Serialize(textWriter, this);
                }
                finally
                {
                    textWriter.Close();
                }
            }
        }

        /// <summary>
        /// Returns the settings read from the file, or defaults when the file is missing or cannot
        /// be read. In the second case the bad file is replaced with the defaults.
        /// </summary>
        static Persistance Deserialize()
        {
            Persistance persistance;
            // Creating a Persistance runs DatabaseManager's type initializer, which asks for
            // Instance again while the outer call still reads the file; the nested call must
            // leave serialization as the outer call set it.
            bool outerPreventSerialization = preventSerialization;
            // With no file present, defaults are returned and nothing is written until the first
            // setter that serializes.
            if (File.Exists(applicationPath + configFile))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(Persistance));
                StreamReader streamReader = null;

                try
                {
                    // Set before the serializer starts calling setters, so that loading does not
                    // rewrite the file it is reading.
                    preventSerialization = true;
                    streamReader = new StreamReader(applicationPath + configFile);
                    persistance = (Persistance)xmlSerializer.Deserialize(streamReader);
                    streamReader.Close();
                }
                catch
                {
                    // Any failure, such as malformed XML or an unparsable time, falls back to
                    // defaults. The reader is closed before the delete, because an open file can
                    // block deletion.
                    persistance = new Persistance();
                    if (streamReader != null)
                        streamReader.Close();
                    // Cleared before Serialize is called; otherwise the write of the fresh
                    // defaults would be skipped.
                    preventSerialization = false;
                    File.Delete(applicationPath + configFile);
                    persistance.Serialize();
                }
            }
            else
                persistance = new Persistance();

            // Restored, whichever path was taken.
            preventSerialization = outerPreventSerialization;
            return persistance;
        }

        #region Sorting

        /// <summary>
        /// Column and order of one list, stored as attributes. Column defaults to Name and Order to
        /// the default SortOrder value.
        /// </summary>
        public class Sorting
        {
            SortOrder sortOrder;
            SortColumn sortColumn = SortColumn.Name;

            [XmlAttribute("Column")]
            public SortColumn Column
            {
                get { return sortColumn; }
                set { sortColumn = value; }
            }

            [XmlAttribute("Order")]
            public SortOrder Order
            {
                get { return sortOrder; }
                set { sortOrder = value; }
            }
        }


        #endregion

        /// <summary>
        /// The properties without XML attributes are written as elements named after the property.
        /// PeriodFilter is written as RecordFilter and defaults to ThisMonth.
        /// </summary>
        public class TimeCardFilter
        {
            Guid clientFilter = DatabaseManager.AllClientsId;
            Guid projectFilter = DatabaseManager.AllProjectsId;
            Guid taskFilter = DatabaseManager.AllTasksId;
            TimeCardsSliderPanel.PeriodFilter periodFilter = TimeCardsSliderPanel.PeriodFilter.ThisMonth;

            public Guid ClientFilter
            {
                get { return clientFilter; }
                set { this.clientFilter = value; }
            }

            public Guid ProjectFilter
            {
                get { return projectFilter; }
                set { this.projectFilter = value; }
            }

            public Guid TaskFilter
            {
                get { return this.taskFilter; }
                set { this.taskFilter = value; }
            }

            [XmlElement("RecordFilter")]
            public TimeCardsSliderPanel.PeriodFilter PeriodFilter
            {
                get { return this.periodFilter; }
                set { this.periodFilter = value; }
            }
        }

        /// <summary>
        /// Written as a Client attribute, which holds the client id that the project list is
        /// filtered by.
        /// </summary>
        public class ProjectFilter
        {
            Guid clientFilter = DatabaseManager.AllClientsId;

            [XmlAttribute("Client")]
            public Guid ClientFilter
            {
                get { return clientFilter; }
                set { this.clientFilter = value; }
            }
        }

        public class TaskFilter
        {
            Guid clientFilter = DatabaseManager.AllClientsId;
            Guid projectFilter = DatabaseManager.AllProjectsId;

            [XmlAttribute("Client")]
            public Guid ClientFilter
            {
                get { return clientFilter; }
                set { this.clientFilter = value; }
            }

            [XmlAttribute("Project")]
            public Guid ProjectFilter
            {
                get { return projectFilter; }
                set { this.projectFilter = value; }
            }

            bool displayFinishedTasks = false;
            /// <summary>
            /// The attribute name is the key used in saved files; renaming it would stop existing
            /// files from restoring this value.
            /// </summary>
            [XmlAttribute("DisplayFiishedTasks")]
            public bool DisplayFinishedTasks
            {
                get { return this.displayFinishedTasks; }
                set { this.displayFinishedTasks = value; }
            }
        }
    }
}
