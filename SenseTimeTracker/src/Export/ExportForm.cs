/*
 * Shows a small form where the user picks an export format, a week or month period and a date, and
 * on confirmation writes the current user's time records from the SQL CE database to a file in the
 * personal folder. The constructor builds the three input items, OnLoad puts them in the list, and
 * the Export or Cancel menu sets DialogResult; OnClosing then saves the choices to Persistance and
 * calls one exporter. The two timesheet formats share ExportBramezo, which streams query rows
 * grouped by project number, task number and task type into one CSV row per group, with an hours
 * cell and a comment cell for each day from Monday to Sunday, between a fixed header and footer.
 * XML and CSV share a second GetTimeCards that builds a client, project, task and time-card tree,
 * which is either serialized or flattened to one line per time card. Each exporter opens and
 * closes the shared DatabaseManager connection itself and writes no file when the period has no
 * records.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

using SenseTimeTracker.CommonSenseControls;
using SenseTimeTracker.Misc;
using SenseTimeTracker.Properties;

using StedySoft.SenseSDK;

namespace SenseTimeTracker.Export
{
  public class ExportForm : CommonSenseForm
  {
    /// <summary>
    /// Periods offered in the period combo; OnClosing reads the selected one back by casting the
    /// combo value.
    /// </summary>
    public enum ExportPeriod
    {
      [Description( "ExportPeriodWeek" )]
      Week,
      [Description( "ExportPeriodMonth" )]
      Month,
    }

    /// <summary>
    /// Formats offered in the type combo; OnClosing sends TERP and MyTime to ExportBramezo and XML
    /// and CSV to their own exporters, and throws for any other value.
    /// </summary>
    public enum ExportType
    {
      [Description( "ExportTypeXML" )]
      XML,
      [Description( "ExportTypeCSV" )]
      CSV,
      [Description( "ExportTypeTERP" )]
      TERP,
      [Description( "ExportTypeMyTime" )]
      MyTime,
    }

    /// <summary>
    /// Chooses which fixed header and footer ExportBramezo writes, and whether the file gets the
    /// "terp" or "mytm" extension.
    /// </summary>
    public enum BramezoExportHeaderType
    {
      TERP,
      MyTime
    }

    /// <summary>
    /// Built in the constructor, shown by Bind and read in OnClosing, which stores its selection
    /// back into Persistance.Instance.ExportType.
    /// </summary>
    private SensePanelComboItem exportTypeComboBoxItem;
    private SensePanelComboItem exportPeriodComboBoxItem;
    /// <summary>
    /// Any day inside the period to export; the week or month bounds are worked out from it.
    /// </summary>
    private SensePanelDateTimeItem exportDateItem;
    private System.ComponentModel.IContainer components;
    private MainMenu mainMenuExportForm;
    private MenuItem menuItemExport;
    private MenuItem menuItemCancel;

    /// <summary>
    /// Returns midnight of the Monday that starts the date's week, with Sunday counted as the last
    /// day. A Wednesday (3) moves back 3 - 1 = 2 days; a Sunday (0) moves by -(0 - 1) - 7 = -6, so
    /// six days back to the Monday before it.
    /// </summary>
    static DateTime DateOfMonday(DateTime date)
    {
      return date.AddDays( -( (int) date.DayOfWeek - 1 ) - ( date.DayOfWeek == DayOfWeek.Sunday ? 7 : 0 ) ).Date;
    }

    /// <summary>
    /// Selects the current user's records that start at or after dateBegin and end before
    /// dateFinal, so a record running past dateFinal is left out. Rows are sorted by client,
    /// project, task number, task type and start time, and both exporters group rows by comparing
    /// each one with the row before it. The caller must open the connection first and close it
    /// afterwards.
    /// </summary>
    static SqlCeDataReader GetTimeCards(DateTime dateBegin,
      DateTime dateFinal, SqlCeConnection connection)
    {
      SqlCeCommand command = new SqlCeCommand(
          @"SELECT *
        FROM Clients
        JOIN Projects ON Clients.clientId = Projects.clientId
        JOIN Tasks ON Projects.projectId = Tasks.projectId
        JOIN TimeRecords ON Tasks.taskId = TimeRecords.taskId
        WHERE timeRecordStartTime >= @dateBegin
        AND timeRecordFinalTime < @dateFinal
        AND TimeRecords.personId = @personId
        ORDER BY Clients.clientId,
        Projects.projectId,
        Tasks.taskNumber,
        Tasks.taskType,
        TimeRecords.timeRecordStartTime", connection );
      command.Parameters.Add( "@dateBegin", dateBegin );
      command.Parameters.Add( "@dateFinal", dateFinal );
      command.Parameters.Add( "@personId", Persistance.Instance.UserId );
      return command.ExecuteReader();
    }

    /// <summary>
    /// Fixed lines written before the data rows. The column row lists Project, Task and Type, then
    /// an hours column and a CommentText column for each day from Monday to Sunday, which is the
    /// layout ExportBramezo's rows follow.
    /// </summary>
    static void WriteTerpHeader(TextWriter writer)
    {
      writer.WriteLine( "START_HEADER," );
      writer.WriteLine( "Overroding Approver, \"\"" );
      // Only the first three parts of the database version go into the comment field.
      writer.WriteLine( "Comments, \"TimeTracker V{0}\"", DatabaseManager.CurrentVersion.ToString( 3 ) );
      writer.WriteLine( "STOP_HEADER," );
      writer.WriteLine( "START_TEMPLATE,,,,,,,,,,,,,,,,," );
      writer.WriteLine( "Project,Task,Type,Mon,CommentText,Tue,CommentText,Wed,CommentText,Thu,CommentText,Fri,CommentText,Sat,CommentText,Sun,CommentText,END_COLUMN" );
    }

    /// <summary>
    /// Fixed closing block written after the last data row; its lines are copied exactly as they
    /// stand.
    /// </summary>
    static void WriteTerpFooter(TextWriter writer)
    {
      writer.WriteLine( "STOP_TEMPLATE,,,,,,,,,,,,,,,,," );
      writer.WriteLine( "###############################" );
      writer.WriteLine( "ORACLE RESERVED SECTION" );
      writer.WriteLine( "###############################" );
      writer.WriteLine( "START_ORACLE," );
      writer.WriteLine( "A|PROJECTS|Attribute1|A|PROJECTS|Attribute2|AE|PROJECTS|Attribute3|PROJECTS|Attribute5|D|DI|CommentText|D|DI|CommentText|D|DI|CommentText|D|DI|CommentText|D|DI|CommentText|D|DI|CommentText|D|DI|CommentText," );
      writer.WriteLine( "2121472," );
      writer.WriteLine( "A|APPROVAL|Attribute10|DI|CommentText|," );
      writer.WriteLine( "STOP_ORACLE,END" );
    }

    /// <summary>
    /// Uses the same column row as the TERP header, but its header fields are padded with commas
    /// instead of carrying a version comment.
    /// </summary>
    static void WriteMyTimeHeader(TextWriter writer)
    {
      writer.WriteLine( "START_HEADER," );
      writer.WriteLine( "Overriding Approver,,,,,,,,,,,,,,,,," );
      writer.WriteLine( "Comments,,,,,,,,,,,,,,,,," );
      writer.WriteLine( "STOP_HEADER," );
      writer.WriteLine( ",,,,,,,,,,,,,,,,," );
      writer.WriteLine( "START_TEMPLATE,,,,,,,,,,,,,,,,," );
      writer.WriteLine( "Project,Task,Type,Mon,CommentText,Tue,CommentText,Wed,CommentText,Thu,CommentText,Fri,CommentText,Sat,CommentText,Sun,CommentText,END_COLUMN" );
    }

    /// <summary>
    /// MyTime's closing block, with its lines padded by commas.
    /// </summary>
    static void WriteMyTimeFooter(TextWriter writer)
    {
      writer.WriteLine( " , , ,,,,,,,,,,,,,,," );
      writer.WriteLine( "STOP_TEMPLATE" );
      writer.WriteLine( "ORACLE RESERVED SECTION" );
      writer.WriteLine( ",,,,,,,,,,,,,,,,," );
      writer.WriteLine( "START_ORACLE," );
      writer.WriteLine( "A|PROJECTS|Attribute1|A|PROJECTS|Attribute2|AE|PROJECTS|Attribute3|PROJECTS|Attribute5|D|DI|CommentText|D|DI|CommentText|D|DI|CommentText|D|DI|CommentText|D|DI|CommentText|D|DI|CommentText|D|DI|CommentText," );
      writer.WriteLine( "2121472,,,,,,,,,,,,,,,,," );
      writer.WriteLine( "A|APPROVAL|Attribute10|DI|CommentText|,,,,,,,,,,,,,,,,," );
      writer.WriteLine( "STOP_ORACLE,END" );
    }

    /// <summary>
    /// Writes time card to Bramezo timesheet in a file.
    /// </summary>
    /// <param name="date">
    /// Date to export
    /// </param>
    /// <param name="exportPeriod">
    /// Specify either week or month.
    /// </param>
    void ExportBramezo(DateTime date, ExportPeriod exportPeriod, BramezoExportHeaderType bramezoExportType)
    {
      DateTime weekDate = date;
      // Each call to the two-argument overload writes one weekly file, so a monthly export
      // produces several files.
      switch(exportPeriod)
      {
        // A period value outside the enum exports nothing.
        default:
          return;

        case ExportPeriod.Week:
          ExportBramezo(weekDate, bramezoExportType);
          break;

        case ExportPeriod.Month:
          // Steps back to the 1st of the month and keeps the time of day; that week's file can
          // begin in the previous month. Each later step of seven days lands in the next week.
          weekDate = weekDate - TimeSpan.FromDays(date.Day - 1);
          // The first test covers the weeks that hold the 1st, 8th, 15th, 22nd and 29th. The
          // second adds one more week when the step has moved into the next month but its Monday
          // is still in this one: in a 31-day month whose 29th is a Saturday, the step reaches the
          // 5th of the next month, also a Saturday, whose Monday is the 31st.
          while (weekDate.Month == date.Month || DateOfMonday(weekDate).Month == date.Month)
          {
            ExportBramezo(weekDate, bramezoExportType);
            weekDate += TimeSpan.FromDays(7);
          }
          break;
      }
    }

    /// <summary>
    /// Writes one file for the Monday-to-Sunday week that holds date. It keeps one pending day
    /// cell: daysSinceStart is the day whose hours (workDuration) and comment (details plus
    /// locationName) are still being collected. Moving to a later day appends that cell as
    /// "hours,comment," and clears it. A new key pads the rest of the week and writes the finished
    /// row.
    /// </summary>
    void ExportBramezo(DateTime date, BramezoExportHeaderType bramezoExportType)
    {
      // Fixes the decimal point as "." for hours, so 90 minutes becomes 1.5 and a decimal comma
      // cannot split the cell.
      CultureInfo culture = new CultureInfo( "en-us" );
      DateTime dateBegin = DateOfMonday(date);
      // Exclusive end: midnight of the following Monday.
      DateTime dateFinal = dateBegin.AddDays( 7 ).Date;

      DatabaseManager.DbConnection.Open();

      SqlCeDataReader reader = GetTimeCards(dateBegin,
        dateFinal, DatabaseManager.DbConnection);

      TextWriter fileWriter = null;
      // Stays MinValue until the first row is read; the closing block tests this to tell whether a
      // row is still pending.
      DateTime daysSinceStart = DateTime.MinValue;

      string projectNumberPrev = null;
      string taskNumberPrev = null;
      string taskTypePrev = null;
      string locationName = string.Empty;
      bool firstTimeCard = true;

      StringBuilder details = new StringBuilder();
      TimeSpan workDuration = TimeSpan.Zero;

      StringBuilder line = new StringBuilder();

      while(reader.Read())
      {
        // The file is created only when the first record arrives, so an empty week leaves no file.
        if(fileWriter == null)
        {
          switch(bramezoExportType)
          {
            case BramezoExportHeaderType.TERP:
              fileWriter = new StreamWriter( DetermineFilename( dateBegin, dateFinal, "terp", true ) );
              WriteTerpHeader( fileWriter );
              break;

            case BramezoExportHeaderType.MyTime:
              fileWriter = new StreamWriter( DetermineFilename( dateBegin, dateFinal, "mytm", true ) );
              WriteMyTimeHeader( fileWriter );
              break;
          }
        }

        string projectNumber = reader["projectNumber"].ToString().Trim();
        string taskNumber = reader["taskNumber"].ToString().Trim();
        string taskTypeCur = reader["taskType"].ToString().Trim();

        // Rows of one project, task and type arrive one after another, so a change of key means
        // the current row is complete. The first row always enters here, because the previous keys
        // start as null.
        if(projectNumberPrev != projectNumber ||
          taskNumberPrev != taskNumber ||
          taskTypePrev != taskTypeCur)
        {
          // Finishes the previous row. It appends the pending day's cell, then ",," for every day
          // left before dateFinal, so the row always has seven day pairs.
          if(!firstTimeCard)
          {
            if(workDuration != TimeSpan.Zero)
            {
              line.Append( workDuration.TotalHours.ToString( culture ) );
              workDuration = TimeSpan.Zero;
            }
            line.Append( "," );
            if(details.Length != 0)
            {
              line.Append( "\"" );
              // Quotes inside the comment are doubled and the whole comment is wrapped in quotes,
              // so commas in it stay in one cell.
              line.Append( details.Replace( "\"", "\"\"" ) );
              // Only the location of the last record added to this cell is written, because
              // locationName is overwritten for each record.
              line.Append( locationName.Replace( "\"", "\"\"" ) );
              line.Append( "\"" );
              details.Length = 0;
            }
            line.Append( "," );
            // Moves past the day whose cell was just appended, then pads the remaining days.
            daysSinceStart = daysSinceStart.AddDays( 1 );
            while (daysSinceStart < dateFinal)
            {
              line.Append( ",," );
              daysSinceStart = daysSinceStart.AddDays( 1 );
            }

            if(null != fileWriter)
            {
              fileWriter.WriteLine( line.ToString() );
            }
            line.Length = 0;
          }
          firstTimeCard = false;

          projectNumberPrev = projectNumber;
          taskNumberPrev = taskNumber;
          taskTypePrev = taskTypeCur;

          // Starts the new row with its three key columns and resets the pending cell to Monday.
          line.Append( projectNumber );
          line.Append( "," );
          line.Append( taskNumber );
          line.Append( "," );
          line.Append( taskTypeCur );
          line.Append( "," );
          daysSinceStart = dateBegin;
        }

        DateTime timeRecordStartTime = (DateTime) reader["timeRecordStartTime"];
        DateTime timeRecordFinalTime = (DateTime) reader["timeRecordFinalTime"];
        // Appends a cell for each day before this record's start day; days with no records come
        // out as ",,". For records of 2 h on Tuesday and 1.5 h on Thursday, the row becomes
        // P,T,Ty,,,2,"a",,,1.5,"b",,,,,,, once the Thursday cell and the padding are added.
        while(daysSinceStart < timeRecordStartTime.Date)
        {
          if(workDuration != TimeSpan.Zero)
          {
            line.Append( workDuration.TotalHours.ToString( culture ) );
            workDuration = TimeSpan.Zero;
          }
          line.Append( "," );
          if(details.Length != 0)
          {
            line.Append( "\"" );
            line.Append( details.Replace( "\"", "\"\"" ) );
            line.Append( locationName.Replace( "\"", "\"\"" ) );
            line.Append( "\"" );
            details.Length = 0;
          }
          line.Append( "," );
          daysSinceStart = daysSinceStart.AddDays( 1 );
        }
        // The whole duration counts on the start day, even for a record that runs past midnight.
        workDuration += timeRecordFinalTime - timeRecordStartTime;

        string description = reader["description"].ToString().Trim();
        string detailsCurr = reader["details"].ToString().Trim();
        // The location suffix comes from the current record only, and only when its task has
        // taskTerpExportLocation set.
        locationName = ( (bool) reader["taskTerpExportLocation"] ) ? ( reader["taskName"] + " " + reader["taskLocation"] ).Trim() : string.Empty;
        if (!string.IsNullOrEmpty( locationName ))
        {
          locationName = ", " + locationName;
        }
        // The description and details of every record on the same day are joined with ", " and
        // empty parts are skipped, so two records give "a, b, c, d".
        if(!string.IsNullOrEmpty( description ) && details.Length != 0)
        {
          details.Append( ", " );
        }
        details.Append( description );
        if(!string.IsNullOrEmpty( detailsCurr ) && details.Length != 0)
        {
          details.Append( ", " );
        }
        details.Append( detailsCurr );

      }

      // All rows have been read; what remains of the last row is already held in the builders.
      DatabaseManager.DbConnection.Close();

      // Writes the last pending row the same way a key change would; this is skipped when the
      // query returned nothing.
      if(DateTime.MinValue != daysSinceStart)
      {
        if(workDuration != TimeSpan.Zero)
        {
          line.Append( workDuration.TotalHours.ToString( culture ) );
          workDuration = TimeSpan.Zero;
        }
        line.Append( "," );
        if(details.Length != 0)
        {
          line.Append( "\"" );
          line.Append( details.Replace( "\"", "\"\"" ) );
          line.Append( locationName.Replace( "\"", "\"\"" ) );
          line.Append( "\"" );
          details.Length = 0;
        }
        line.Append( "," );
        daysSinceStart = daysSinceStart.AddDays( 1 );
        while(daysSinceStart < dateFinal)
        {
          line.Append( ",," );
          daysSinceStart = daysSinceStart.AddDays( 1 );
        }

        if(null != fileWriter)
        {
          fileWriter.WriteLine( line.ToString() );
        }
      }

      // The footer is written only when a file was created.
      if(null != fileWriter)
      {
        switch(bramezoExportType)
        {
          case BramezoExportHeaderType.TERP:
            WriteTerpFooter( fileWriter );
            break;
          case BramezoExportHeaderType.MyTime:
            WriteMyTimeFooter( fileWriter );
            break;
        }

        fileWriter.Close();
      }
    }

    /// <summary>
    /// Builds a path in the personal folder from the first day and the last included day (dateFinal
    /// minus one, since dateFinal is exclusive), both formatted "MMM dd, yyyy" in the current
    /// culture. With withWeekNumber, the CalendarWeek of dateBegin is inserted padded to two
    /// digits, so week 5 appears as KW05.
    /// </summary>
    private string DetermineFilename(DateTime dateBegin, DateTime dateFinal, string fileExtension, bool withWeekNumber)
    {
      if (withWeekNumber)
      {
        return string.Format( Environment.GetFolderPath( Environment.SpecialFolder.Personal ) + Path.DirectorySeparatorChar + @"timecard - KW{0:D2} - {1} - {2}.{3}",
          CalendarWeek( dateBegin ), dateBegin.ToString( "MMM dd, yyyy" ), dateFinal.AddDays( -1 ).ToString( "MMM dd, yyyy" ), fileExtension );
      }
      else
      {
        return string.Format( Environment.GetFolderPath( Environment.SpecialFolder.Personal ) + Path.DirectorySeparatorChar + @"timecard - {0} - {1}.{2}",
          dateBegin.ToString( "MMM dd, yyyy" ), dateFinal.AddDays( -1 ).ToString( "MMM dd, yyyy" ), fileExtension );
      }
    }

    /// <summary>
    /// Sets up the three input items from the stored choices but does not show them; Bind adds them
    /// to the list when the form loads.
    /// </summary>
    public ExportForm()
    {
      InitializeComponent();

      menuItemExport.Text = Resources.MenuItemExport;
      menuItemCancel.Text = Resources.MenuItemCancel;

      //ExportType
      this.exportTypeComboBoxItem = new SensePanelComboItem();
      this.exportTypeComboBoxItem.LabelText = string.Format( "{0}:", Resources.ExportToTabel );
      this.exportTypeComboBoxItem.ShowSeparator = true;
      // Each pair from GetValues becomes a combo entry, with the pair's value passed first and its
      // key second; the stored choice is then selected.
      foreach(KeyValuePair<object, string> pair in Persistance.Instance.ExportType.GetValues())
      {
        this.exportTypeComboBoxItem.Items.Add( new SensePanelComboItem.Item( pair.Value, pair.Key ) );
      }
      this.exportTypeComboBoxItem.SelectedValue = Persistance.Instance.ExportType;

      //ExportPeriod
      this.exportPeriodComboBoxItem = new SensePanelComboItem();
      this.exportPeriodComboBoxItem.LabelText = string.Format( "{0}:", Resources.PeriodLabel );
      this.exportPeriodComboBoxItem.ShowSeparator = true;
      foreach(KeyValuePair<object, string> pair in Persistance.Instance.ExportPeriod.GetValues())
      {
        this.exportPeriodComboBoxItem.Items.Add( new SensePanelComboItem.Item( pair.Value, pair.Key ) );
      }
      this.exportPeriodComboBoxItem.SelectedValue = Persistance.Instance.ExportPeriod;

      this.exportDateItem = new SensePanelDateTimeItem();
      this.exportDateItem.LabelText = string.Format( "{0}:", Resources.ExportDate );
      // The date item starts at the current moment, so by default the current week or month is
      // exported.
      this.exportDateItem.DateTime = DateTime.Now;
      this.exportDateItem.ShowSeparator = true;
      this.exportDateItem.DisplayStyle = SensePanelDateTimeItem.Style.Default;

      this.senseHeaderCtrl.Text = Resources.PanelExportName;
    }

    protected override void OnLoad(EventArgs e)
    {
      Bind();
    }

    /// <summary>
    /// Runs the export while the form closes, only when Export has set DialogResult to OK. The
    /// combo selections are saved to Persistance first, so they become the defaults the next time
    /// the form is built. Any exception from an exporter comes out of here.
    /// </summary>
    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
      if(DialogResult == DialogResult.OK)
      {
        Persistance.Instance.ExportType = (ExportType) exportTypeComboBoxItem.SelectedValue;
        Persistance.Instance.ExportPeriod = (ExportPeriod) exportPeriodComboBoxItem.SelectedValue;
        switch(Persistance.Instance.ExportType)
        {
          default:
            throw new NotSupportedException( "Unsupported export type" );

          case ExportType.TERP:
            ExportBramezo( exportDateItem.DateTime, Persistance.Instance.ExportPeriod, BramezoExportHeaderType.TERP );
            break;

          case ExportType.MyTime:
            ExportBramezo( exportDateItem.DateTime, Persistance.Instance.ExportPeriod, BramezoExportHeaderType.MyTime );
            break;

          case ExportType.XML:
            ExportToXML( exportDateItem.DateTime, Persistance.Instance.ExportPeriod );
            break;

          case ExportType.CSV:
            ExportToCSV( exportDateItem.DateTime, Persistance.Instance.ExportPeriod );
            break;
        }
      }
    }

    void Bind()
    {
      // Resets the scroll position and clears the list first, so calling Bind again does not add
      // the items twice.
      senseListCtrl.TopIndex = 0;
      senseListCtrl.Clear();

      senseListCtrl.AddItem( new SensePanelDividerItem( String.Empty, Resources.ExportExplanationLabel ) );

      senseListCtrl.AddItem( exportTypeComboBoxItem );
      senseListCtrl.AddItem( exportPeriodComboBoxItem );
      senseListCtrl.AddItem( exportDateItem );
    }

    /// <summary>
    /// Setting DialogResult on a form shown modally closes it, which leads to OnClosing and the
    /// export.
    /// </summary>
    private void menuItemExport_Click(object sender, EventArgs e)
    {
      DialogResult = DialogResult.OK;
    }

    private void menuItemCancel_Click(object sender, EventArgs e)
    {
      DialogResult = DialogResult.Cancel;
    }

    /// <summary>
    /// Lists the public static fields of the value's enum type, which for an enum are its member
    /// names; the value passed in only supplies the type.
    /// </summary>
    public IEnumerable<string> GetNames( Enum enumeration )
    {
      List<string> names = new List<string>();
      foreach(var field in enumeration.GetType().GetFields( System.Reflection.BindingFlags.Public |
                      System.Reflection.BindingFlags.Static ))
        names.Add( field.Name );
      return names;
    }

    private int CalendarWeek(DateTime date)
    {
      // t is the Thursday of the week that starts on Monday, and the week belongs to t's year;
      // week 1 is the one that holds 4 January, counted by its Thursday too.
      DateTime t = date.AddDays( 3 - ( (int) date.DayOfWeek + 6 ) % 7 ).Date;
      DateTime jan4 = new DateTime( t.Year, 1, 4 );
      // Moves 4 January to the Thursday of its Monday-start week in the same way. (DayOfWeek + 6)
      // % 7 counts Monday as 0 and Sunday as 6, so a Sunday steps back 3 days.
      DateTime jan4ThisWeek = jan4.AddDays( 3 - ( (int) jan4.DayOfWeek + 6 ) % 7 ).Date;
      TimeSpan diff = t - jan4ThisWeek;

      // Both dates are Thursdays at midnight, so diff is a whole number n of weeks and Floor gives
      // n + 1. A Thursday two weeks after week 1's Thursday gives floor(3.5) = 3.
      double weekNumber = 1.5 + diff.TotalDays / 7;

      return (int) Math.Floor( weekNumber );
    }

    protected override void Dispose(bool disposing)
    {
      // Releases the designer components, if any, before the base form cleans up.
      if(disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    /// <summary>
    /// Creates the two-item menu and wires its click handlers; the constructor then replaces the
    /// English texts set here with texts from Resources.
    /// </summary>
    private void InitializeComponent()
    {
      this.mainMenuExportForm = new MainMenu();
      this.menuItemExport = new MenuItem();
      this.menuItemCancel = new MenuItem();
      this.SuspendLayout();

      this.mainMenuExportForm.MenuItems.Add( this.menuItemExport );
      this.mainMenuExportForm.MenuItems.Add( this.menuItemCancel );

      this.menuItemExport.Text = "Export";
      this.menuItemExport.Click += new EventHandler( this.menuItemExport_Click );

      this.menuItemCancel.Text = "Cancel";
      this.menuItemCancel.Click += new EventHandler( this.menuItemCancel_Click );

      this.AutoScaleDimensions = new SizeF( 96F, 96F );
      this.AutoScaleMode = AutoScaleMode.Dpi;
      this.ClientSize = new Size( 240, 268 );
      this.Menu = this.mainMenuExportForm;
      this.Name = "ExportForm";
      this.ResumeLayout( false );
    }

    /// <summary>
    /// Writes nothing when the period has no records; the week number goes into the file name only
    /// for a weekly export.
    /// </summary>
    public void ExportToXML(DateTime date, ExportPeriod exportPeriod)
    {
      DateTime dateBegin, dateFinal;
      TimeTrackerXML xml = GetTimeCards( date, exportPeriod, out dateBegin, out dateFinal );
      if(xml == null)
      {
        return;
      }
      xml.Serialize( DetermineFilename( dateBegin, dateFinal, "xml", exportPeriod == ExportPeriod.Week ) );
    }

    /// <summary>
    /// Works out the period bounds with an exclusive end: a week runs from Monday to the next
    /// Monday, and a month from its 1st to the 1st of the next month. Any other period throws
    /// before the connection is opened. The finally block closes the connection even when reading
    /// fails, and the result is null when no row was read.
    /// </summary>
    private TimeTrackerXML GetTimeCards(DateTime date, ExportPeriod exportPeriod, out DateTime dateBegin, out DateTime dateFinal)
    {
      switch(exportPeriod)
      {
        case ExportPeriod.Week:
          dateBegin = DateOfMonday( date );
          dateFinal = dateBegin.AddDays( 7 ).Date;
          break;
        case ExportPeriod.Month:
          dateBegin = new DateTime( date.Year, date.Month, 1 );
          dateFinal = dateBegin.AddMonths( 1 );
          break;
        default:
          throw new Exception( "Unsupported period!" );
      }

      DatabaseManager.DbConnection.Open();

      try
      {
        SqlCeDataReader reader = GetTimeCards( dateBegin,
          dateFinal, DatabaseManager.DbConnection );

        TimeTrackerXML xml = null;
        TimeTrackerXML.Client client = null;
        TimeTrackerXML.Project project = null;
        TimeTrackerXML.Task task = null;

        while(reader.Read())
        {
          if(xml == null)
          {
            xml = new TimeTrackerXML();
          }

          // A new node is made only when the id differs from the previous row's, so each parent
          // appears once only while the query's ORDER BY keeps its rows together.
          if(client == null || client.Id != (Guid) reader["clientId"])
          {
            client = new TimeTrackerXML.Client();
            client.Id = (Guid) reader["clientId"];
            client.Name = reader["clientName"].ToString();
            client.Type = reader["clientType"].ToString();
            xml.Clients.Add( client );
          }

          // A new project is added under the current client; the current project is compared by
          // its id alone.
          if(project == null || project.Id != (Guid) reader["projectId"])
          {
            project = new TimeTrackerXML.Project();
            project.Id = (Guid) reader["projectId"];
            project.Name = reader["projectName"].ToString();
            project.Number = reader["projectNumber"].ToString();
            project.Type = reader["projectType"].ToString();
            client.Projects.Add( project );
          }

          if(task == null || task.Id != (Guid) reader["taskId"])
          {
            task = new TimeTrackerXML.Task();
            task.Id = (Guid) reader["taskId"];
            task.Name = reader["taskName"].ToString();
            task.Number = reader["taskNumber"].ToString();
            task.Type = reader["taskType"].ToString();
            task.Location = reader["taskLocation"].ToString();
            task.Description = reader["taskDescription"].ToString();
            task.Estimate = (int) reader["taskEstimate"];
            project.Tasks.Add( task );
          }

          // Each row becomes one time card under the current task, with its strings left
          // untrimmed, unlike the timesheet export.
          task.TimeCards.Add( new TimeTrackerXML.TimeCard()
            {
              Description = reader["description"].ToString(),
              Details = reader["details"].ToString(),
              StartTime = (DateTime) reader["timeRecordStartTime"],
              FinalTime = (DateTime) reader["timeRecordFinalTime"]
            }
            );
        }

        return xml;
      }
      finally
      {
        DatabaseManager.DbConnection.Close();
      }
    }

    /// <summary>
    /// Flattens the tree into one line per time card and repeats the client, project and task
    /// columns on each line. The file is skipped when there are no records.
    /// </summary>
    public void ExportToCSV(DateTime date, ExportPeriod exportPeriod)
    {
      DateTime dateBegin, dateFinal;
      TimeTrackerXML xml = GetTimeCards( date, exportPeriod, out dateBegin, out dateFinal );
      if(xml == null)
      {
        return;
      }

      TextWriter writer = new StreamWriter( DetermineFilename( dateBegin, dateFinal, "csv", exportPeriod == ExportPeriod.Week ) );

      writer.WriteLine( "ClientName,ClientType,ProjectName,ProjectNumber,ProjectType,TaskName,TaskNumber,TaskType,TaskLocation,TaskEstimate,StartTime,FinalTime,Description,Details" );
      foreach(var client in xml.Clients)
      {
        foreach(var project in client.Projects)
        {
          foreach(var task in project.Tasks)
          {
            foreach(var timecard in task.TimeCards)
            {
              // Text fields go through Csv, while the estimate is an int and needs no quoting.
              // Times use DateTime.ToString in the current culture, and Csv quotes them if they
              // contain a comma.
              writer.WriteLine( Csv( client.Name ) + "," + Csv( client.Type ) + "," + Csv( project.Name ) + "," + Csv( project.Number ) + "," + Csv( project.Type ) + "," + Csv( task.Name ) + "," + Csv( task.Number ) + "," + 
                Csv( task.Type ) + "," + Csv( task.Location ) + "," + task.Estimate + "," + Csv( timecard.StartTime.ToString() ) + "," + Csv( timecard.FinalTime.ToString() ) + "," + Csv( timecard.Description ) + "," + Csv( timecard.Details ) );
            }
          }
        }
      }

      writer.Close();
    }

    /// <summary>
    /// A field that holds a comma, a quote or a line break is quoted, its quotes doubled, so it
    /// stays one cell.
    /// </summary>
    private static string Csv(string field)
    {
      // For say "hi", ok the result is "say ""hi"", ok"; a field without any of these characters
      // is returned unchanged.
      return field.IndexOfAny( new[] { ',', '"', '\r', '\n' } ) < 0 ? field : "\"" + field.Replace( "\"", "\"\"" ) + "\"";
    }
  }
}
