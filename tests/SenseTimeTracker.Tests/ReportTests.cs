/*
 * Checks the totals that the reports panel builds from time cards for three kinds of report.
 * Report stores the report type in Persistance and then binds a ReportsSliderPanel, so the panel
 * is built for that type. Each test first makes its own named user current and adds cards of known
 * hours. It then reads the display items from the list. The tests check monthly totals and the
 * running balance, a project month measured against the calendar's required time, and utilisation
 * against task estimates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.Holidays;
using SenseTimeTracker.Misc;
using SenseTimeTracker.Reports;
using StedySoft.SenseSDK;
using Xunit;

namespace SenseTimeTracker.Tests
{
    public class ReportTests
    {
        public ReportTests()
        {
            // Only Ensure is called here; each test picks its own user by name, so its sums start
            // from that user's cards.
            TestEnvironment.Ensure();
        }

        private static ReportsSliderPanel Report(ReportType type, out SenseListControl list)
        {
            // Stored before binding, because the panel is built for the report type held in
            // Persistance.
            Persistance.Instance.ReportType = type;
            return Data.Bind(form => new ReportsSliderPanel(form), out list);
        }

        [Fact]
        public void TheTotalReportSumsEachMonthByCategoryAndCarriesTheBalance()
        {
            TestEnvironment.CurrentUser("total report");
            Task task = Data.Task(Data.Project(Data.Client()));
            // Cards of 100 h, 150 h and 10 h fall in January 2025, February 2025 and February
            // 2026.
            Data.Card(task, new DateTime(2025, 1, 6, 9, 0, 0), 100);
            Data.Card(task, new DateTime(2025, 2, 3, 9, 0, 0), 150);
            Data.Card(task, new DateTime(2026, 2, 2, 9, 0, 0), 10);

            SenseListControl list;
            Report(ReportType.Total, out list);
            SaldoReportDisplayItem[] months = Gui.Items<SaldoReportDisplayItem>(list).ToArray();

            // Newest month first, February of each year on its own; January 2025 requires 23
            // days of 8 h, February 20.
            Assert.Equal(new[] { new DateTime(2026, 2, 2, 9, 0, 0), new DateTime(2025, 2, 3, 9, 0, 0), new DateTime(2025, 1, 6, 9, 0, 0) }, months.Select(m => m.Date));
            // months[2] is January 2025. Cards whose task has no category are summed under
            // UnknownTaskCategoryId.
            Assert.Equal(TimeSpan.FromHours(100), months[2].CategoryTotals[DatabaseManager.UnknownTaskCategoryId].CategoryTotal);
            Assert.Equal(TimeSpan.FromHours(184), months[2].Required);
            Assert.Equal(TimeSpan.FromHours(100 - 184), months[2].Saldo);
            Assert.Equal(TimeSpan.FromHours(160), months[1].Required);
            // The balance carries over from month to month. January gives 100 − 184 = −84 h;
            // February adds 150 − 160 = −10 h, giving −94 h.
            Assert.Equal(TimeSpan.FromHours(100 - 184 + 150 - 160), months[1].Saldo);
            Assert.Equal(TimeSpan.FromHours(10), months[0].CategoryTotals[DatabaseManager.UnknownTaskCategoryId].CategoryTotal);
        }

        [Fact]
        public void TheProjectReportSumsTheMonthAgainstTheRequiredTime()
        {
            TestEnvironment.CurrentUser("project report");
            Project project = Data.Project(Data.Client());
            Task task = Data.Task(project);
            // month is the first day of the previous month. The cards on its 2nd and 3rd day give
            // 6 + 4 = 10 h, and the 5 h card falls in the current month.
            DateTime month = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(-1);
            Data.Card(task, month.AddDays(1).AddHours(9), 6);
            Data.Card(task, month.AddDays(2).AddHours(9), 4);
            Data.Card(task, month.AddMonths(1).AddDays(1).AddHours(9), 5);

            SenseListControl list;
            Report(ReportType.Project, out list);
            var period = Gui.Item<SensePanelComboItem>(list, item => item.LabelText == "Month:");
            // The assertions below expect index 2 to select the previous month, because only the
            // 10 h are counted.
            period.SelectedIndex = 2;

            // Required time is the sum of Calendar.Estimation over that month, and overtime is 10
            // h minus that sum.
            double required = Calendar.Estimation(month, month.AddMonths(1)).Values.Sum();
            var total = Gui.Items<MonthlyProjectTotalReportDisplayItem>(list).Single();
            Assert.Equal(TimeSpan.FromHours(10), total.FrameTotal);
            Assert.Equal(TimeSpan.FromHours(required), total.FrameRequired);
            Assert.Equal(TimeSpan.FromHours(10 - required), total.FrameOvertime);
            Assert.Equal(new[] { project.Name }, Gui.Items<ReportDisplayItem>(list).Select(item => item.ProjectName));
        }

        [Fact]
        public void UtilisationCountsMinutesAgainstTheEstimatesOfTasksThatHaveOne()
        {
            TestEnvironment.CurrentUser("utilisation");
            Client client = Data.Client();
            Project project = Data.Project(client);
            Task estimated = Data.Task(project, "estimated", 10);
            Data.Task(project, "open");
            // Two cards on the estimated task give 1.5 + 1 = 2.5 h, even though the first starts
            // 30 seconds past the minute. The 3 h card on the "open" task has no estimate and is
            // not counted.
            Data.Card(estimated, new DateTime(2025, 5, 5, 9, 0, 30), 1.5);
            Data.Card(estimated, new DateTime(2025, 5, 6, 9, 0, 0), 1);
            // Data.Task's result for "open" was not kept, so the task is found by name prefix and
            // project.
            Data.Card(Task.Tasks.Single(t => t.Name.StartsWith("open") && t.Project == project.Id), new DateTime(2025, 5, 7, 9, 0, 0), 3);

            SenseListControl list;
            Report(ReportType.UtilisationByClient, out list);
            UtilisationDisplayItem byClient = Gui.Items<UtilisationDisplayItem>(list).Single(item => item.Label == client.Name);
            // The client row shows 2.5 h used out of the task's 10 h estimate.
            Assert.Equal(2.5f, byClient.UtilisationCurrent);
            Assert.Equal(10f, byClient.UtilisationLimit);

            Report(ReportType.UtilisationByProject, out list);
            Assert.Equal(2.5f, Gui.Items<UtilisationDisplayItem>(list).Single(item => item.Label == project.Name).UtilisationCurrent);
            Report(ReportType.UtilisationByTask, out list);
            // Only the estimated task gets a row in the by-task report.
            Assert.Equal(new[] { estimated.Name }, Gui.Items<UtilisationDisplayItem>(list).Select(item => item.Label));
            // Resets the report type so that later tests start from the Total report.
            Persistance.Instance.ReportType = ReportType.Total;
        }
    }
}
