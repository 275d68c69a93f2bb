/*
 * Lists the current user's time cards in a slider panel, filtered by client, project, task and
 * period, and lets the user create, edit, copy and delete them. The filter choices live in
 * Persistance.Instance.FilterForTimeCards. BindFilter builds cascading combo boxes from them, and
 * the combo box handlers write changes back. Bind reads the same settings to assemble a
 * parameterised SQL query, loads the matching records into TimeCard objects, sorts them and adds
 * one display item per card. Every menu action that changes data ends by calling Bind again, so
 * the list reflects the database.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using System.Data.SqlServerCe;
using StedySoft.SenseSDK;
using SenseTimeTracker.Misc;
using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.Main;
using SenseTimeTracker.CommonSenseControls;
using SenseTimeTracker.Reports;
using SenseTimeTracker.Properties;
using System.Linq;

namespace SenseTimeTracker.TimeCards
{
    public class TimeCardsSliderPanel : CommonSliderPanel<TimeCard>
    {
#region Constructor

        /// <summary>
        /// The menu flags enable New, Edit, Remove and Copy, which match the four overridden click
        /// handlers below.
        /// </summary>
        public TimeCardsSliderPanel(Form form) : base(form, "TimeRecordSmallIcon.png", "TimeRecordLargeIcon.png", MenuEnty.New | MenuEnty.Edit | MenuEnty.Remove | MenuEnty.Copy)
        {
            // Starts with the persisted sort order, and allows sorting only by date, description
            // or duration.
            this.sorting = Persistance.Instance.TimeRecordsSorting;
            this.sortColumns = SortColumn.Date | SortColumn.Description | SortColumn.Duration;
        }

#endregion

#region Filters

        /// <summary>
        /// Each value's Description attribute holds a resource key for its combo box text. Bind
        /// turns every value except All into a half-open date window. The "two" values span the
        /// previous unit plus the current one.
        /// </summary>
        public enum PeriodFilter
        {
            [Description("TimeCardPeriodAll")]
            All,
            [Description("TimeCardPeriodThisWeek")]
            ThisWeek,
            [Description("TimeCardPeriodLastWeek")]
            LastWeek,
            [Description("TimeCardPeriodTwoWeeks")]
            TwoWeeks,
            [Description("TimeCardPeriodThisMonth")]
            ThisMonth,
            [Description("TimeCardPeriodLastMonth")]
            LastMonth,
            [Description("TimeCardPeriodTwoMonths")]
            TwoMonths,
            [Description("TimeCardPeriodThisYear")]
            ThisYear,
            [Description("TimeCardPeriodTLastYear")]
            LastYear,
            [Description("TimeCardPeriodTwoYears")]
            TwoYears,
        }

#endregion

        public override string Name
        {
            get { return Resources.PanelTimeCardsName; }
        }

        /// <summary>
        /// A new card starts at TimeCard.LatestTime() and ends at the default final time. It is
        /// inserted, and the list rebound, only if the dialog returns OK.
        /// </summary>
        protected override void MenuItemNewEntry_Click(object sender, EventArgs e)
        {
            using (var helper = new DialogHelper(this.ownedForm))
            {
                // ConsiderCompletedTasks is true here but false when an existing card is edited.
                TimeCardEditForm dialog = new TimeCardEditForm()
                {
                    TimeRecord = new TimeCard() { StartDateTime = TimeCard.LatestTime(), FinalDateTime = Persistance.Instance.DefaultFinalTime, NewCard = true },
                    ConsiderCompletedTasks = true
                };

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    dialog.TimeRecord.Insert();
                    this.Bind(senseListControl);
                }
            }
        }

        /// <summary>
        /// Does nothing unless the focused item is a TimeCardDisplayItem. The list is rebuilt only
        /// when the edit was saved.
        /// </summary>
        protected override void MenuItemEditEntry_Click(object sender, EventArgs e)
        {
            TimeCardDisplayItem item = senseListControl.FocusedItem as TimeCardDisplayItem;
            if (item != null)
            {
                if (EditTimeRecord(item.TimeCard.Id) == DialogResult.OK)
                {
                    this.Bind(senseListControl);
                }
            }
        }

        protected override void MenuItemCopyEntry_Click(object sender, EventArgs e)
        {
            TimeCardDisplayItem item = senseListControl.FocusedItem as TimeCardDisplayItem;
            if (item != null)
            {
                Guid timeRecordId = item.TimeCard.Id;
                // The copy is written to the database before the dialog opens. A cancelled edit
                // therefore has to delete it again so no stray record is left. The list is rebound
                // either way.
                Guid clonedTimeRecordId = TimeCard.Copy(timeRecordId);
                if (this.EditTimeRecord(clonedTimeRecordId) != DialogResult.OK)
                {
                    TimeCard.Delete(clonedTimeRecordId);
                }
                this.Bind(senseListControl);
            }
        }

        protected override void MenuItemRemoveEntry_Click(object sender, EventArgs e)
        {
            TimeCardDisplayItem item = senseListControl.FocusedItem as TimeCardDisplayItem;
            if (item != null)
            {
                // Deletion needs an explicit Yes; any other answer leaves both the card and the
                // list untouched.
                if (StedySoft.SenseSDK.DrawingCE.SenseAPIs.SenseMessageBox.Show(Resources.DialogDeleteQuestion, Resources.DialogHeaderRemoveTimeCard, SenseMessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    TimeCard.Delete(item.TimeCard.Id);
                    this.Bind(senseListControl);
                }
            }
        }

        /// <summary>
        /// Builds the four filter combo boxes in the order client, project, task, period. Each
        /// later list is bound using the values chosen in the earlier ones, so the project list
        /// depends on the client and the task list depends on both. When a stored filter value is
        /// not in its list, the first item is selected and written back to the settings, so the
        /// settings match what is shown.
        /// </summary>
        public override void BindFilter()
        {
            SensePanelComboItem clientFilterComboBox = new SensePanelComboItem();
            clientFilterComboBox.LabelText = string.Format("{0}:", Resources.ClientLabel);
            clientFilterComboBox.ShowSeparator = true;
            Binder.BindCombobox(clientFilterComboBox.Items, Guid.Empty, Guid.Empty, true, false);
            clientFilterComboBox.SelectedValue = Persistance.Instance.FilterForTimeCards.ClientFilter;
            // Changing the client, project or task stores the new value and calls BindFilter
            // again, which rebuilds the dependent lists. The period handler only stores its value.
            clientFilterComboBox.OnSelectedValueChanged += new SensePanelComboItem.SelectedValueChangedEventHandler(clientFilterComboBox_OnSelectedValueChanged);
            if (clientFilterComboBox.SelectedIndex == -1)
            {
                clientFilterComboBox.SelectedIndex = 0;
                Persistance.Instance.FilterForTimeCards.ClientFilter = (Guid)clientFilterComboBox.Items[0].Value;
            }

            SensePanelComboItem projectFilterComboBox = new SensePanelComboItem();
            projectFilterComboBox.LabelText = string.Format("{0}:", Resources.ProjectLabel);
            projectFilterComboBox.ShowSeparator = true;
            Binder.BindCombobox(projectFilterComboBox.Items, (Guid)clientFilterComboBox.SelectedValue, Guid.Empty, true, false);
            projectFilterComboBox.SelectedValue = Persistance.Instance.FilterForTimeCards.ProjectFilter;
            projectFilterComboBox.OnSelectedValueChanged += new SensePanelComboItem.SelectedValueChangedEventHandler(projectFilterComboBox_OnSelectedValueChanged);
            if (projectFilterComboBox.SelectedIndex == -1)
            {
                projectFilterComboBox.SelectedIndex = 0;
                Persistance.Instance.FilterForTimeCards.ProjectFilter = (Guid)projectFilterComboBox.Items[0].Value;
            }

            SensePanelComboItem taskFilterComboBox = new SensePanelComboItem();
            taskFilterComboBox.LabelText = string.Format("{0}:", Resources.TaskLabel);
            taskFilterComboBox.ShowSeparator = true;
            Binder.BindCombobox(taskFilterComboBox.Items, (Guid)clientFilterComboBox.SelectedValue, (Guid)projectFilterComboBox.SelectedValue, true, false);
            taskFilterComboBox.SelectedValue = Persistance.Instance.FilterForTimeCards.TaskFilter;
            taskFilterComboBox.OnSelectedValueChanged += new SensePanelComboItem.SelectedValueChangedEventHandler(taskFilterComboBox_OnSelectedValueChanged);
            if (taskFilterComboBox.SelectedIndex == -1)
            {
                taskFilterComboBox.SelectedIndex = 0;
                Persistance.Instance.FilterForTimeCards.TaskFilter = (Guid)taskFilterComboBox.Items[0].Value;
            }

            SensePanelComboItem periodFilterComboBox = new SensePanelComboItem();
            periodFilterComboBox.LabelText = string.Format("{0}:", Resources.PeriodLabel);
            periodFilterComboBox.ShowSeparator = true;
            periodFilterComboBox.OnSelectedValueChanged += new SensePanelComboItem.SelectedValueChangedEventHandler(periodFilterComboBox_OnSelectedValueChanged);
            // Items come from the PeriodFilter enum and are keyed by the enum value, so the
            // handler can cast the selection back.
            foreach (KeyValuePair<Object, string> kvp in EnumExtension.GetValues(typeof(PeriodFilter)))
            {
                periodFilterComboBox.Items.Add(new SensePanelComboItem.Item(kvp.Value, kvp.Key));
            }
            periodFilterComboBox.SelectedValue = Persistance.Instance.FilterForTimeCards.PeriodFilter;

            BindFilter(new SenseListControl.ISenseListItem[] { clientFilterComboBox, projectFilterComboBox, taskFilterComboBox, periodFilterComboBox }, Resources.TimeCardsFilterHeader);
        }

#region Bind

        /// <summary>
        /// Builds the list after base.Bind: first a summary of the client, project and task
        /// filters, then an explanatory divider, then one item per matching time card.
        /// </summary>
        public override void Bind(SenseListControl senseListControl)
        {
            base.Bind(senseListControl);

            filterItem.PrimaryText = string.Format("{0}: {1}, {2}: {3}, {4}: {5}", Resources.ClientLabel, DatabaseManager.ClientName(Persistance.Instance.FilterForTimeCards.ClientFilter),
                                                                                   Resources.ProjectLabel, DatabaseManager.ProjectName(Persistance.Instance.FilterForTimeCards.ProjectFilter),
                                                                                   Resources.TaskLabel, DatabaseManager.TaskName(Persistance.Instance.FilterForTimeCards.TaskFilter));
            senseListControl.AddItem(new SensePanelDividerItem(string.Empty, Resources.TimeCardsExplanation));

            SqlCeCommand myCommand = new SqlCeCommand(string.Empty, DatabaseManager.DbConnection);

            // The WHERE clause is built up piece by piece. Each optional condition ends with AND,
            // and the person condition is always appended last, so the clause is complete even
            // when no other filter applies. The same string and parameters serve both queries
            // below.
            string fromClause = "FROM TimeRecords JOIN Tasks ON TimeRecords.taskId = Tasks.taskId JOIN Projects ON Tasks.projectId = Projects.projectId JOIN Clients ON Projects.clientId = Clients.clientId WHERE ";
            // A filter equal to its "all" id adds neither a condition nor a parameter.
            if (Persistance.Instance.FilterForTimeCards.ClientFilter != DatabaseManager.AllClientsId)
            {
                fromClause += "Projects.clientId = @clientId AND ";
                myCommand.Parameters.Add("@clientId", Persistance.Instance.FilterForTimeCards.ClientFilter);
            }
            if (Persistance.Instance.FilterForTimeCards.ProjectFilter != DatabaseManager.AllProjectsId)
            {
                fromClause += "Projects.projectId = @projectId AND ";
                myCommand.Parameters.Add("@projectId", Persistance.Instance.FilterForTimeCards.ProjectFilter);
            }
            if (Persistance.Instance.FilterForTimeCards.TaskFilter != DatabaseManager.AllTasksId)
            {
                fromClause += "Tasks.taskId = @taskId AND ";
                myCommand.Parameters.Add("@taskId", Persistance.Instance.FilterForTimeCards.TaskFilter);
            }

            // Don't show shared local time records that have been created by other user.
            fromClause += "TimeRecords.personId=@personId";
            myCommand.Parameters.Add("@personId", Persistance.Instance.UserId);

            // Start of the current week, by the culture's first weekday. Example with Monday
            // first: on a Wednesday (3 - 1 + 7) % 7 = 2, so two days back; on a Sunday (0 - 1 + 7)
            // % 7 = 6, back to the previous Monday. The + 7 keeps the operand non-negative, since
            // % keeps the sign of a negative left side.
            DateTime firstDate = DateTime.Now.Date - TimeSpan.FromDays((DateTime.Now.Date.DayOfWeek - DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek + 7) % 7);
            // Each case adds a start bound and an end bound. All matches no case, so it adds no
            // parameters here and no date condition below. The month and year cases replace
            // firstDate with the first day of the current month or year. For example, LastMonth in
            // March gives 1 February up to 1 March.
            switch (Persistance.Instance.FilterForTimeCards.PeriodFilter)
            {
                case PeriodFilter.ThisWeek:
                    myCommand.Parameters.Add("@timeFilterStart", firstDate);
                    myCommand.Parameters.Add("@timeFilterFinal", firstDate.AddDays(7));
                    break;
                case PeriodFilter.LastWeek:
                    myCommand.Parameters.Add("@timeFilterStart", firstDate.AddDays(-7));
                    myCommand.Parameters.Add("@timeFilterFinal", firstDate);
                    break;
                case PeriodFilter.TwoWeeks:
                    myCommand.Parameters.Add("@timeFilterStart", firstDate.AddDays(-7));
                    myCommand.Parameters.Add("@timeFilterFinal", firstDate.AddDays(7));
                    break;
                case PeriodFilter.ThisMonth:
                    firstDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    myCommand.Parameters.Add("@timeFilterStart", firstDate);
                    myCommand.Parameters.Add("@timeFilterFinal", firstDate.AddMonths(1));
                    break;
                case PeriodFilter.LastMonth:
                    firstDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    myCommand.Parameters.Add("@timeFilterStart", firstDate.AddMonths(-1));
                    myCommand.Parameters.Add("@timeFilterFinal", firstDate);
                    break;
                case PeriodFilter.TwoMonths:
                    firstDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                    myCommand.Parameters.Add("@timeFilterStart", firstDate.AddMonths(-1));
                    myCommand.Parameters.Add("@timeFilterFinal", firstDate.AddMonths(1));
                    break;
                case PeriodFilter.ThisYear:
                    firstDate = new DateTime(DateTime.Now.Year, 1, 1);
                    myCommand.Parameters.Add("@timeFilterStart", firstDate);
                    myCommand.Parameters.Add("@timeFilterFinal", firstDate.AddYears(1));
                    break;
                case PeriodFilter.LastYear:
                    firstDate = new DateTime(DateTime.Now.Year, 1, 1);
                    myCommand.Parameters.Add("@timeFilterStart", firstDate.AddYears(-1));
                    myCommand.Parameters.Add("@timeFilterFinal", firstDate);
                    break;
                case PeriodFilter.TwoYears:
                    firstDate = new DateTime(DateTime.Now.Year, 1, 1);
                    myCommand.Parameters.Add("@timeFilterStart", firstDate.AddYears(-1));
                    myCommand.Parameters.Add("@timeFilterFinal", firstDate.AddYears(1));
                    break;
            }

            if (Persistance.Instance.FilterForTimeCards.PeriodFilter != PeriodFilter.All)
            {
                // A record qualifies only if it lies wholly inside the window: it starts at or
                // after the start bound and ends strictly before the end bound.
                fromClause += " AND timeRecordStartTime >= @timeFilterStart AND timeRecordFinalTime < @timeFilterFinal";
            }

            myCommand.CommandText = string.Concat("SELECT timeRecordId, description, timeRecordStartTime, timeRecordFinalTime ", fromClause);

            // The connection is opened here and closed at the end of the method, covering both
            // readers.
            DatabaseManager.DbConnection.Open();
            SqlCeDataReader dataReader = myCommand.ExecuteReader();

            // Only id, description, start and end are loaded; the other TimeCard properties keep
            // their defaults in these list items.
            List<TimeCard> timeRecords = new List<TimeCard>();
            while (dataReader.Read())
            {
                timeRecords.Add(new TimeCard()
                {
                    Id = (Guid)dataReader["timeRecordId"],
                    Description = dataReader["description"].ToString(),
                    StartDateTime = (DateTime)dataReader["timeRecordStartTime"],
                    FinalDateTime = (DateTime)dataReader["timeRecordFinalTime"]
                });
            }

            // The second query returns every time record of any task that has at least one record
            // matching the filters, together with the task estimate, ordered by start time. Its
            // subquery reuses fromClause, so it needs the same parameters already on the command.
            myCommand.CommandText = string.Concat("SELECT timeRecordId, Tasks.taskId, timeRecordStartTime, timeRecordFinalTime, taskEstimate ",
                                                  "FROM TimeRecords ",
                                                  "JOIN Tasks ON Tasks.taskId = TimeRecords.taskId ",
                                                  "WHERE Tasks.taskId IN ",
                                                  "(SELECT TimeRecords.taskId ", fromClause,
                                                  ") ",
                                                  "ORDER BY timeRecordStartTime");
            // Only called after the first reader has been drained by the loop above and closed;
            // the same connection stays open for both readers.
            dataReader.Dispose();
            dataReader = myCommand.ExecuteReader();

            var enumTimeRecords = from timeRecord in timeRecords
                                  select timeRecord;

            // Passed by ref so the sort can replace the sequence; the items are added in the
            // resulting order.
            SortFilter(ref enumTimeRecords);

            foreach (var timeRecord in enumTimeRecords)
            {
                senseListControl.AddItem(new TimeCardDisplayItem() { TimeCard = timeRecord });
            }

            Dictionary<Guid, Dictionary<Guid, TimeSpan>> tasks = new Dictionary<Guid, Dictionary<Guid, TimeSpan>>();
            while (dataReader.Read())
            {
                Guid taskId = (Guid)dataReader["taskId"];
                TimeSpan timeSpan = (DateTime)dataReader["timeRecordFinalTime"]  - (DateTime)dataReader["timeRecordStartTime"];

                if (!tasks.ContainsKey(taskId))
                {
                    tasks.Add(taskId, new Dictionary<Guid, TimeSpan>());
                }
            }


            DatabaseManager.DbConnection.Close();
        }

#endregion

#region Event Handling

        /// <summary>
        /// Only stores the period; the list shows it the next time Bind reads the filter settings.
        /// </summary>
        private void periodFilterComboBox_OnSelectedValueChanged(object Sender, object Value)
        {
            Persistance.Instance.FilterForTimeCards.PeriodFilter = (PeriodFilter)Value;
        }

        private void clientFilterComboBox_OnSelectedValueChanged(object Sender, object Value)
        {
            Persistance.Instance.FilterForTimeCards.ClientFilter = (Guid)Value;
            BindFilter();
        }

        private void projectFilterComboBox_OnSelectedValueChanged(object Sender, object Value)
        {
            Persistance.Instance.FilterForTimeCards.ProjectFilter = (Guid)Value;
            BindFilter();
        }

        private void taskFilterComboBox_OnSelectedValueChanged(object Sender, object Value)
        {
            Persistance.Instance.FilterForTimeCards.TaskFilter = (Guid)Value;
            BindFilter();
        }

#endregion

        /// <summary>
        /// Loads the card by id, opens it with completed tasks excluded, and saves through Update
        /// only on OK. Returns OK only when the card was saved and Cancel for any other dialog
        /// result. The copy handler relies on this to delete an unsaved clone.
        /// </summary>
        private DialogResult EditTimeRecord(Guid timeRecordId)
        {
            DialogResult result = DialogResult.Cancel;

            using (var helper = new DialogHelper(this.ownedForm))
            {
                TimeCardEditForm dialog = new TimeCardEditForm()
                {
                    TimeRecord = TimeCard.GetTimeCard(timeRecordId),
                    ConsiderCompletedTasks = false
                };

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    dialog.TimeRecord.Update();
                    result = DialogResult.OK;
                }
            }

            return result;
        }
    }
}
