/*
 * Shows reports for the current user. The report type is chosen from a menu built from the
 * ReportType values and stored in Persistance.Instance.ReportType, and choosing a report or a
 * period rebinds the list. Utilisation reports compare recorded hours per client, project or task
 * with the summed task estimates. The total report groups time records by month and category and
 * keeps a running balance against the required hours from Calendar.Estimation. The project report
 * lists per-project totals for one selected month under a frame summary. Each query opens the
 * shared DatabaseManager connection and closes it after reading.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Windows.Forms;
using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.Holidays;
using SenseTimeTracker.Main;
using SenseTimeTracker.Misc;
using StedySoft.SenseSDK;
using SenseTimeTracker.Properties;

namespace SenseTimeTracker.Reports
{
    public class ReportsSliderPanel : SliderPanel
    {
        /// <summary>
        /// Period selector for the project report; its seven entries are rebuilt on each project
        /// bind.
        /// </summary>
        private SensePanelComboItem reportPeriodItem;

        /// <summary>
        /// Summary row whose frame values are set by BindProjectReport.
        /// </summary>
        private MonthlyProjectTotalReportDisplayItem frameTotalItem;

        /// <summary>
        /// Month around which the period selector is built; only its year and month are used.
        /// </summary>
        private DateTime reportPeriod = DateTime.Now;

        public ReportsSliderPanel(Form form)
            : base(form, "ReportsSmallIcon.png", "ReportsLargeIcon.png")
        {
            menuItem = new MenuItem();
            menuItem.Text = Resources.MenuItemMenu;
            menuItem.Popup += menuItem_Popup;

            // menuPath holds the chain of parent menus from the root down to the current nesting
            // level.
            var menuPath = new List<MenuItem>();
            var currentLevel = 0;

            menuPath.Add(menuItem);
            // Values are visited in order, and EnumExtension.Level gives each one's depth. For
            // example, with A(0), B(0), B1(1), C(0), the item B1 turns B into a submenu and C
            // returns to the root.
            foreach (var val in EnumExtension.GetValues(typeof(ReportType)))
            {
                var menuItemChild = new ReportTypeMenuItem();
                menuItemChild.Text = val.Value;
                menuItemChild.ReportType = (ReportType)val.Key;
                menuItemChild.Click += reportTypeMenuItem_Click;

                var newLevel = EnumExtension.Level(val.Key);

                if (newLevel > currentLevel)
                {
                    // Going one level deeper makes the item added last at the current level the
                    // parent. It gets the popup handler so its own children show check marks.
                    var newMenuItem = menuPath[currentLevel].MenuItems[menuPath[currentLevel].MenuItems.Count - 1];
                    newMenuItem.Popup += menuItem_Popup;

                    menuPath.Add(newMenuItem);
                }

                if (newLevel < currentLevel)
                {
                    // Going shallower removes one entry from the path.
                    menuPath.RemoveAt(currentLevel);
                }

                currentLevel = newLevel;
                menuPath[currentLevel].MenuItems.Add(menuItemChild);
            }

            reportPeriodItem = new SensePanelComboItem();
            reportPeriodItem.LabelText = string.Format("{0}:", Resources.ReportPeriod);
            reportPeriodItem.OnSelectedValueChanged += reportPeriodItem_OnSelectedValueChanged;
            reportPeriodItem.ShowSeparator = true;

            frameTotalItem = new MonthlyProjectTotalReportDisplayItem();
        }

        void reportPeriodItem_OnSelectedValueChanged(object Sender, object Value)
        {
            // Index 3 is the middle entry built by BindProjectReport, whose value is the current
            // reportPeriod month, so choosing it needs no rebind.
            if (reportPeriodItem.SelectedIndex != 3)
            {
                reportPeriod = (DateTime)Value;
                Bind(senseListControl);
            }
        }

        void reportTypeMenuItem_Click(object sender, EventArgs e)
        {
            // The chosen type is stored persistently before the list is rebuilt from it.
            Persistance.Instance.ReportType = ((ReportTypeMenuItem)sender).ReportType;
            Bind(senseListControl);
        }

        void menuItem_Popup(object sender, EventArgs e)
        {
            // Every child was created as a ReportTypeMenuItem, so the cast holds. Only leaf items
            // are checked, so submenu parents never show a check mark.
            foreach (ReportTypeMenuItem reportTypeMenuItem in ((MenuItem)sender).MenuItems)
            {
                if (reportTypeMenuItem.MenuItems.Count == 0)
                {
                    reportTypeMenuItem.Checked = reportTypeMenuItem.ReportType == Persistance.Instance.ReportType;
                }
            }
        }

        public override string Name
        {
            get
            {
                return Resources.PanelReportsName;
            }
        }

        public override void Bind(SenseListControl senseListControl)
        {
            base.Bind(senseListControl);

            // Any ReportType without a case here throws.
            switch (Persistance.Instance.ReportType)
            {
                case ReportType.Total:
                    BindTotalReport();
                    break;

                case ReportType.Project:
                    BindProjectReport();
                    break;

                case ReportType.UtilisationByClient:
                    BindUtilisationByClientReport();
                    break;

                case ReportType.UtilisationByProject:
                    BindUtilisationByProjectReport();
                    break;

                case ReportType.UtilisationByTask:
                    BindUtilisationByTaskReport();
                    break;

                default:
                    throw new NotSupportedException();
            }
        }

        private void BindUtilisationByClientReport()
        {
            // The inner query sums the minutes per task and takes one estimate per task with AVG.
            // The outer query adds both up per client, so an estimate counts once per task no
            // matter how many records it has. Tasks without a positive estimate are left out.
            var command = new SqlCeCommand("SELECT clientName, SUM(usageTime) AS usageTime, SUM(taskEstimate) AS taskEstimate FROM (SELECT Clients.clientName, SUM(DATEDIFF(Minute, TimeRecords.timeRecordStartTime, TimeRecords.timeRecordFinalTime)) AS usageTime, AVG(Tasks.taskEstimate) AS taskEstimate FROM Clients INNER JOIN Projects ON Projects.clientId = Clients.clientId INNER JOIN Tasks ON Tasks.projectId = Projects.projectId INNER JOIN TimeRecords ON TimeRecords.taskId = Tasks.taskId WHERE TimeRecords.personId = @personId AND Tasks.taskEstimate > 0GROUP BY Clients.clientName, Tasks.taskId) AS T GROUP BY clientName", DatabaseManager.DbConnection);

            command.Parameters.Add("@personId", Persistance.Instance.UserId);

            DatabaseManager.DbConnection.Open();

            var reader = command.ExecuteReader();

            while (reader.Read())
            {
                // Minutes are divided by 60 to give hours.
                senseListControl.AddItem(new UtilisationDisplayItem
                {
                    Label = reader["clientName"].ToString(),
                    UtilisationCurrent = float.Parse(reader["usageTime"].ToString()) / 60,
                    UtilisationLimit = float.Parse(reader["taskEstimate"].ToString()),
                });
            }

            DatabaseManager.DbConnection.Close();
        }

        private void BindUtilisationByProjectReport()
        {
            // Same two-step aggregation as the client report, grouped by project name instead.
            var command = new SqlCeCommand("SELECT projectName, SUM(usageTime) AS usageTime, SUM(taskEstimate) AS taskEstimate FROM (SELECT Projects.projectName, SUM(DATEDIFF(Minute, TimeRecords.timeRecordStartTime, TimeRecords.timeRecordFinalTime)) AS usageTime, AVG(Tasks.taskEstimate) AS taskEstimate FROM Projects INNER JOIN Tasks ON Tasks.projectId = Projects.projectId INNER JOIN TimeRecords ON TimeRecords.taskId = Tasks.taskId WHERE TimeRecords.personId = @personId AND Tasks.taskEstimate > 0GROUP BY Projects.projectName, Tasks.taskId) AS T GROUP BY projectName", DatabaseManager.DbConnection);

            command.Parameters.Add("@personId", Persistance.Instance.UserId);

            DatabaseManager.DbConnection.Open();

            var reader = command.ExecuteReader();

            while (reader.Read())
            {
                senseListControl.AddItem(new UtilisationDisplayItem
                {
                    Label = reader["projectName"].ToString(),
                    UtilisationCurrent = float.Parse(reader["usageTime"].ToString()) / 60,
                    UtilisationLimit = float.Parse(reader["taskEstimate"].ToString()),
                });
            }

            DatabaseManager.DbConnection.Close();
        }

        private void BindUtilisationByTaskReport()
        {
            // Here the inner query groups by task name alone, so tasks with the same name are
            // merged into one row.
            var command = new SqlCeCommand("SELECT taskName, SUM(usageTime) AS usageTime, SUM(taskEstimate) AS taskEstimate FROM (SELECT Tasks.taskName, SUM(DATEDIFF(Minute, TimeRecords.timeRecordStartTime, TimeRecords.timeRecordFinalTime)) AS usageTime, AVG(Tasks.taskEstimate) AS taskEstimate FROM Tasks INNER JOIN TimeRecords ON TimeRecords.taskId = Tasks.taskId WHERE TimeRecords.personId = @personId AND Tasks.taskEstimate > 0GROUP BY Tasks.taskName) AS T GROUP BY taskName", DatabaseManager.DbConnection);

            command.Parameters.Add("@personId", Persistance.Instance.UserId);

            DatabaseManager.DbConnection.Open();

            var reader = command.ExecuteReader();

            while (reader.Read())
            {
                senseListControl.AddItem(new UtilisationDisplayItem
                {
                    Label = reader["taskName"].ToString(),
                    UtilisationCurrent = float.Parse(reader["usageTime"].ToString()) / 60,
                    UtilisationLimit = float.Parse(reader["taskEstimate"].ToString()),
                });
            }

            DatabaseManager.DbConnection.Close();
        }

        private void BindTotalReport()
        {
            // Records come sorted by start time, which the month grouping below depends on.
            var command = new SqlCeCommand("SELECT Projects.projectId, Projects.projectName, timeRecordStartTime, timeRecordFinalTime, Tasks.taskCategoryId, taskCategoryName FROM TimeRecords INNER JOIN Tasks ON Tasks.taskId = TimeRecords.taskId INNER JOIN Projects ON Projects.projectId = Tasks.projectId INNER JOIN TaskCategories ON Tasks.taskCategoryId = TaskCategories.taskCategoryId WHERE TimeRecords.personId = @personId ORDER BY timeRecordStartTime", DatabaseManager.DbConnection);

            command.Parameters.Add("@personId", Persistance.Instance.UserId);

            DatabaseManager.DbConnection.Open();

            var reader = command.ExecuteReader();

            // DateTime.MinValue marks that no month has started yet.
            var currentMonth = DateTime.MinValue;
            Dictionary<Guid, SaldoReportDisplayItem.CategoryTotalValuePair> currentMonthCategoryTotals = null;
            var rows = new List<SaldoReportDisplayItem>();
            // Running balance of recorded minus required time, passed to AddItem and carried from
            // month to month in date order.
            var saldo = TimeSpan.Zero;

            while (reader.Read())
            {
                var timeRecordStartTime = (DateTime)reader["timeRecordStartTime"];

                // A new month starts when the month or year changes. The finished month is turned
                // into a row first, and the first record only opens a month.
                if (timeRecordStartTime.Month != currentMonth.Month || timeRecordStartTime.Year != currentMonth.Year || currentMonth == DateTime.MinValue)
                {
                    if (currentMonth != DateTime.MinValue)
                    {
                        rows.Add(AddItem(currentMonth, currentMonthCategoryTotals, ref saldo));
                    }

                    currentMonth = timeRecordStartTime;
                    currentMonthCategoryTotals = new Dictionary<Guid, SaldoReportDisplayItem.CategoryTotalValuePair>();
                }

                var startTime = (DateTime)reader["timeRecordStartTime"];
                var finalTime = (DateTime)reader["timeRecordFinalTime"];

                var taskCategory = new Category
                {
                    Id = (Guid)reader["taskCategoryId"],
                    Name = reader["taskCategoryName"].ToString(),
                };

                // Category totals are keyed by category id. A record's whole duration counts to
                // the month of its start time.
                if (!currentMonthCategoryTotals.ContainsKey(taskCategory.Id))
                {
                    currentMonthCategoryTotals.Add(
                        taskCategory.Id,
                        new SaldoReportDisplayItem.CategoryTotalValuePair
                        {
                            TaskCategory = taskCategory,
                            CategoryTotal = TimeSpan.Zero,
                        });
                }

                currentMonthCategoryTotals[taskCategory.Id].CategoryTotal += finalTime - startTime;
            }

            // Flushes the last open month, if any records were read.
            if (currentMonth != DateTime.MinValue)
            {
                rows.Add(AddItem(currentMonth, currentMonthCategoryTotals, ref saldo));
            }

            DatabaseManager.DbConnection.Close();

            // The rows are built oldest first so the balance accumulates in time order, then shown
            // newest first.
            var sortedItems = rows.OrderByDescending(item => item.Date);

            foreach (var sortedItem in sortedItems)
            {
                senseListControl.AddItem(sortedItem);
            }
        }

        private void BindProjectReport()
        {
            // Seven entries run from three months before reportPeriod's month to three after. For
            // a period in month M they are M-3 to M+3, and index 3 is M itself.
            reportPeriodItem.Items.Clear();
            for (var i = -3; i <= 3; i++)
            {
                var reportPeriodTime = new DateTime(reportPeriod.Year, reportPeriod.Month, 1).AddMonths(i);
                reportPeriodItem.Items.Add(new SensePanelComboItem.Item(reportPeriodTime.ToString("MMMM yyyy"), reportPeriodTime));
            }
            reportPeriodItem.SelectedIndex = 3;

            senseListControl.TopIndex = 0;
            // The list is cleared here, so the selector, summary and divider stay the first three
            // rows.
            senseListControl.Clear();
            senseListControl.AddItem(reportPeriodItem);
            senseListControl.AddItem(frameTotalItem);
            senseListControl.AddItem(new SensePanelDividerItem(string.Empty, Resources.ReportProjectsDeviderText));

            var reportPeriodTimeBegin = (DateTime)reportPeriodItem.SelectedValue;

            // Calendar.Estimation yields hours per day for the month, and their sum is the
            // required time.
            var estimation = Calendar.Estimation(reportPeriodTimeBegin, reportPeriodTimeBegin.AddMonths(1));

            var totalTimeRequired = TimeSpan.Zero;

            foreach (var item in estimation.Values)
            {
                totalTimeRequired += TimeSpan.FromHours(item);
            }

            // The query takes records that start before the month ends and start or end within it
            // or later. Ordering by project id keeps each project's records together.
            var command = new SqlCeCommand("SELECT Projects.projectId, Projects.projectName, timeRecordStartTime, timeRecordFinalTime FROM TimeRecords INNER JOIN Tasks ON Tasks.taskId = TimeRecords.taskId INNER JOIN Projects ON Projects.projectId = Tasks.projectId WHERE TimeRecords.personId = @personId AND (timeRecordStartTime >= @startTime OR timeRecordFinalTime >= @startTime) AND timeRecordStartTime < @finalTime ORDER BY Projects.projectId, timeRecordStartTime", DatabaseManager.DbConnection);

            command.Parameters.Add("@personId", Persistance.Instance.UserId);
            command.Parameters.Add("@startTime", reportPeriodTimeBegin);
            command.Parameters.Add("@finalTime", reportPeriodTimeBegin.AddMonths(1));

            DatabaseManager.DbConnection.Open();

            var reader = command.ExecuteReader();

            var previousProjectId = Guid.Empty;
            var previousProjectName = string.Empty;
            var totalProjectTime = TimeSpan.Zero;

            var totalTime = TimeSpan.Zero;

            var rows = new List<ReportDisplayItem>();

            while (reader.Read())
            {
                var projectId = new Guid(reader["projectId"].ToString());

                // When the project id changes, the finished project's total becomes a row, and the
                // first record only starts a project.
                if (projectId != previousProjectId)
                {
                    if (previousProjectId != Guid.Empty)
                    {
                        rows.Add(new ReportDisplayItem
                        {
                            ProjectName = previousProjectName,
                            ProjectTotalTime = totalProjectTime,
                            ProjectId = previousProjectId,
                        });
                    }

                    totalProjectTime = TimeSpan.Zero;
                    previousProjectName = reader["projectName"].ToString();
                    previousProjectId = new Guid(reader["projectId"].ToString());
                }

                var timeRecordStartTime = (DateTime)reader["timeRecordStartTime"];
                var timeRecordFinalTime = (DateTime)reader["timeRecordFinalTime"];

                var timeRecordTime = timeRecordFinalTime - timeRecordStartTime;

                totalTime += timeRecordTime;
                totalProjectTime += timeRecordTime;

                // Days that have records lose their estimate; assigning by key adds days outside
                // the month, but they are zero. What is left are days with no time recorded.
                estimation[timeRecordStartTime.Date] = 0;
                estimation[timeRecordFinalTime.Date] = 0;
            }

            if (previousProjectId != Guid.Empty)
            {
                rows.Add(new ReportDisplayItem
                {
                    ProjectName = previousProjectName,
                    ProjectTotalTime = totalProjectTime,
                    ProjectId = previousProjectId,
                });
            }

            // Hours still expected on unrecorded days from today on.
            var totalTimeOvertime = Estimation(estimation);

            DatabaseManager.DbConnection.Close();

            frameTotalItem.FrameTotal = totalTime;
            frameTotalItem.FrameRequired = totalTimeRequired;
            // For example, with 160 h required, 100 h recorded and 50 h still expected, Estimated
            // is 150 h and Overtime is -10 h.
            frameTotalItem.FrameEstimated = totalTime + totalTimeOvertime;
            frameTotalItem.FrameOvertime = totalTime - totalTimeRequired + totalTimeOvertime;

            // The rows keep the query's project-id order.
            var sortedItems = from item in rows select item;

            foreach (var sortedItem in sortedItems)
            {
                senseListControl.AddItem(sortedItem);
            }
        }

        /// <summary>
        /// Estimated hours of the given days from today on
        /// </summary>
        private TimeSpan Estimation(Dictionary<DateTime, double> estimation)
        {
            var totalTime = TimeSpan.Zero;

            foreach (var day in estimation.Keys)
            {
                // Today counts as upcoming, since the comparison uses today's date at midnight.
                if (day >= DateTime.Now.Date)
                {
                    totalTime += TimeSpan.FromHours(estimation[day]);
                }
            }

            return totalTime;
        }

        /// <summary>
        /// Builds one month's row of the total report and adds that month's recorded minus required
        /// time to saldo.
        /// </summary>
        private SaldoReportDisplayItem AddItem(DateTime date, Dictionary<Guid, SaldoReportDisplayItem.CategoryTotalValuePair> categoryTotals, ref TimeSpan saldo)
        {
            var startOfCurrentMonth = new DateTime(date.Year, date.Month, 1);
            // Unlike the project report, recorded days keep their estimate here, so every
            // remaining day of the current month counts in the projection. Months wholly in the
            // past project zero.
            var estimation = Calendar.Estimation(startOfCurrentMonth, startOfCurrentMonth.AddMonths(1));

            var requiredTime = TimeSpan.Zero;

            foreach (var item in estimation.Values)
            {
                requiredTime += TimeSpan.FromHours(item);
            }

            var totalTime = TimeSpan.Zero;

            foreach (var categoryTotal in categoryTotals.Values)
            {
                totalTime += categoryTotal.CategoryTotal;
            }

            // Only the recorded balance is carried into saldo; the projection below affects this
            // row alone.
            saldo += totalTime - requiredTime;

            var totalTimeOvertime = Estimation(estimation);

            // The shown Saldo adds this month's projection to the running balance.
            return new SaldoReportDisplayItem
            {
                Date = date,
                CategoryTotals = categoryTotals,

                Total = totalTime,
                Required = requiredTime,
                Overtime = totalTime - requiredTime + totalTimeOvertime,
                Saldo = saldo + totalTimeOvertime,
            };
        }
    }
}
