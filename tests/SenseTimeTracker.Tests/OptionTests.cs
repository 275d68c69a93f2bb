/*
 * Drives the options panel and the persisted settings through the user interface and checks the
 * results. The first test taps the panel's date-time items while a Dialogs queue answers each time
 * picker in turn. It then checks the values stored in Persistance.Instance and that a new TimeCard
 * and a new WorkingTime take them up. The second test serializes changed settings and reads them
 * back in a fresh application domain. Both tests put the shared singleton's values back
 * afterwards, because that singleton outlives each test.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.Misc;
using SenseTimeTracker.Option;
using SenseTimeTracker.TimeCards;
using StedySoft.SenseSDK;
using Xunit;

namespace SenseTimeTracker.Tests
{
    public class OptionTests
    {
        /// <summary>
        /// Touching TestEnvironment runs its static constructor, which empties the test home and
        /// TimeTracker.xml before the first test runs; CurrentUser then makes the "tester" user
        /// current.
        /// </summary>
        public OptionTests()
        {
            TestEnvironment.Ensure();
            TestEnvironment.CurrentUser();
        }

        /// <summary>
        /// Returns one dialog answer. It sets the last DateTimePicker on the form to today at the
        /// given time and presses OK; for example, PickTime(7, 30) gives today at 07:30.
        /// </summary>
        private static Action<Form> PickTime(int hour, int minute)
        {
            return form =>
            {
                Gui.Controls<DateTimePicker>(form).Last().Value = DateTime.Today.AddHours(hour).AddMinutes(minute);
                Dialogs.Press(DialogResult.OK)(form);
            };
        }

        [Fact]
        public void DefaultTimesAreChosenKeptInOrderAndUsedByNewCards()
        {
            SenseListControl list;
            Data.Bind(form => new OptionSliderPanel(form), out list);
            SensePanelDateTimeItem[] items = Gui.Items<SensePanelDateTimeItem>(list).ToArray();

            // Each tap that opens a modal picker takes the next queued answer, in order: 7:30,
            // 16:00, 7:45, and then 6:00 for the second tap on items[1].
            using (new Dialogs(PickTime(7, 30), PickTime(16, 0), PickTime(7, 45), PickTime(6, 0)))
            {
                Gui.Tap(list, items[0]);
                Gui.Tap(list, items[1]);
                Gui.Tap(list, items[2]);
                // A final time before the start is moved up to the start.
                Gui.Tap(list, items[1]);
            }

            // Worked through: the final time of 6:00 lies before the start of 7:30, so it is
            // stored as 7:30; the picked 7:45 becomes a daily working time of 7.75 h.
            Assert.Equal(new TimeSpan(7, 30, 0), Persistance.Instance.DefaultStartTime.TimeOfDay);
            Assert.Equal(new TimeSpan(7, 30, 0), Persistance.Instance.DefaultFinalTime.TimeOfDay);
            Assert.Equal(TimeSpan.FromHours(7.75), Persistance.Instance.DefaultDailyWorkingTime);
            var card = new TimeCard();
            Assert.Equal(new TimeSpan(7, 30, 0), card.StartDateTime.TimeOfDay);
            Assert.Equal(TimeSpan.FromHours(7.75), new WorkingTime().DailyWorkingTime);

            // Restores 9:00, 17:00 and 8 h so that later tests start from these defaults on the
            // shared singleton.
            Persistance.Instance.DefaultStartTime = DateTime.Today.AddHours(9);
            Persistance.Instance.DefaultFinalTime = DateTime.Today.AddHours(17);
            Persistance.Instance.DefaultDailyWorkingTime = TimeSpan.FromHours(8);
        }

        /// <summary>
        /// Runs inside the restart domain, where Persistance.Instance is that domain's own
        /// instance, loaded from the file. The five values are joined with ';' and handed back
        /// through SetData, because a callback can return nothing directly.
        /// </summary>
        private static void ReadSettings()
        {
            Persistance settings = Persistance.Instance;
            AppDomain.CurrentDomain.SetData("settings", string.Join(";", settings.FilterForTasks.DisplayFinishedTasks, settings.ClientsSorting.Order,
                settings.ReportType, settings.FilterForTimeCards.PeriodFilter, settings.UserId));
        }

        [Fact]
        public void SettingsSurviveARestart()
        {
            Persistance.Instance.FilterForTasks.DisplayFinishedTasks = true;
            Persistance.Instance.ClientsSorting.Order = SenseTimeTracker.Misc.SortOrder.Descending;
            Persistance.Instance.ReportType = ReportType.UtilisationByTask;
            Persistance.Instance.FilterForTimeCards.PeriodFilter = TimeCardsSliderPanel.PeriodFilter.LastYear;
            // Writes the non-default values set above, so that the restart has something to read.
            Persistance.Instance.Serialize();

            // A new start, in an application domain of its own, reads TimeTracker.xml afresh.
            AppDomain restart = AppDomain.CreateDomain("restart", null, new AppDomainSetup { ApplicationBase = DatabaseManager.ApplicationPath });
            try
            {
                restart.DoCallBack(ReadSettings);
                // UserId is compared with this domain's value, which the constructor set, so the
                // current user must survive the restart as well.
                Assert.Equal(string.Join(";", true, SenseTimeTracker.Misc.SortOrder.Descending, ReportType.UtilisationByTask, TimeCardsSliderPanel.PeriodFilter.LastYear, Persistance.Instance.UserId),
                    restart.GetData("settings"));
            }
            finally
            {
                // Unloading in finally removes the domain even when the assertion fails.
                AppDomain.Unload(restart);
            }

            Persistance.Instance.FilterForTasks.DisplayFinishedTasks = false;
            Persistance.Instance.ClientsSorting.Order = SenseTimeTracker.Misc.SortOrder.Ascending;
            Persistance.Instance.ReportType = ReportType.Total;
            Persistance.Instance.FilterForTimeCards.PeriodFilter = TimeCardsSliderPanel.PeriodFilter.ThisMonth;
        }
    }
}
