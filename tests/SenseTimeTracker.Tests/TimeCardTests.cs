/*
 * xUnit tests that drive the time-card slider panel through its menu and answer its dialogs with
 * scripted handlers, then check the cards it lists and stores. Each test first picks a current
 * user and sets the period filter and sorting in the shared Persistance.Instance, and only then
 * binds a new panel, because the list is built from those settings at bind time. Cards made by
 * other tests also land in the same store, so the assertions pick out cards by description.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.Misc;
using SenseTimeTracker.TimeCards;
using StedySoft.SenseSDK;
using Xunit;

namespace SenseTimeTracker.Tests
{
    public class TimeCardTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this constructor prepares the environment
        /// before every test method.
        /// </summary>
        public TimeCardTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void ANewCardStartsWhereTheDaysLastCardEndedAndIsCopiedEditedAndRemoved()
        {
            TestEnvironment.CurrentUser("cards");
            // The filter is set before the panel is bound, so today's cards fall inside the listed
            // period.
            Persistance.Instance.FilterForTimeCards.PeriodFilter = TimeCardsSliderPanel.PeriodFilter.ThisWeek;
            Task task = Data.Task(Data.Project(Data.Client()));
            // Later in the day than the other tests' cards, which count too.
            Data.Card(task, DateTime.Now.Date.AddHours(20), 2.5);
            SenseListControl list;
            // Builds the panel on a form and returns the list control it fills, which the
            // assertions read.
            var panel = Data.Bind(form => new TimeCardsSliderPanel(form), out list);

            // The handler fills the edit dialog that the New click opens, picking the seeded task
            // and typing a description so the new card can be found afterwards.
            using (new Dialogs(Dialogs.Fill(edit =>
            {
                Gui.Item<SensePanelComboItem>(edit, item => item.LabelText == "Client:").SelectedValue = task.Client;
                Gui.Item<SensePanelComboItem>(edit, item => item.LabelText == "Project:").SelectedValue = task.Project;
                Gui.Item<SensePanelComboItem>(edit, item => item.LabelText == "Task:").SelectedValue = task.Id;
                Gui.Type(edit, Gui.TextItem(edit, "Description"), "second");
            })))
                Gui.Click(panel.Menu, "New");

            TimeCardDisplayItem second = Gui.Item<TimeCardDisplayItem>(list, item => item.TimeCard.Description == "second");
            // The seeded card starts at 20:00 and runs 2.5 hours, so it ends at 22:30, which is
            // 22.5 hours into the day and becomes the new card's start.
            Assert.Equal(DateTime.Now.Date.AddHours(22.5), second.TimeCard.StartDateTime);
            // Reads the card back by id, so this checks the stored task and not only what the list
            // shows.
            Assert.Equal(task.Id, TimeCard.GetTimeCard(second.TimeCard.Id).Task);

            // The copy's start is typed as 10:59, which snaps to the quarter below it.
            list.FocusedItem = second;
            using (new Dialogs(
                Dialogs.Fill(edit =>
                {
                    Gui.Type(edit, Gui.TextItem(edit, "Description"), "third");
                    // Tapping the start-time item opens a picker dialog, which the second handler
                    // answers.
                    Gui.Tap(edit, Gui.Item<SensePanelDateTimeItem>(edit, item => item.LabelText == "Start time:"));
                }),
                form =>
                {
                    Gui.Controls<DateTimePicker>(form).Last().Value = DateTime.Now.Date.AddHours(10).AddMinutes(59);
                    Dialogs.Press(DialogResult.OK)(form);
                }))
                Gui.Click(panel.Menu, "Copy");
            // The descriptions are sorted before comparing, so the list's own order plays no part
            // here. The card seeded at 20:00 is listed as "work".
            Assert.Equal(new[] { "second", "third", "work" }, Gui.Items<TimeCardDisplayItem>(list).Select(item => item.TimeCard.Description).OrderBy(d => d));
            // 10:59 snaps down to 10:45, which is 10.75 hours.
            Assert.Equal(DateTime.Now.Date.AddHours(10.75), Gui.Item<TimeCardDisplayItem>(list, item => item.TimeCard.Description == "third").TimeCard.StartDateTime);

            list.FocusedItem = Gui.Item<TimeCardDisplayItem>(list, item => item.TimeCard.Description == "third");
            // Answers the removal prompt with Yes.
            using (new Dialogs(Dialogs.Press(DialogResult.Yes)))
                Gui.Click(panel.Menu, "Remove");
            // Only "second" and the seeded card remain.
            Assert.Equal(2, Gui.Items<TimeCardDisplayItem>(list).Count());

            // A card whose task is gone is refused, and the connection is closed again.
            Assert.ThrowsAny<Exception>(() => new TimeCard { Task = Guid.NewGuid(), StartDateTime = DateTime.Now, FinalDateTime = DateTime.Now }.Insert());
            Assert.Equal(System.Data.ConnectionState.Closed, DatabaseManager.DbConnection.State);
        }

        [Fact]
        public void TheListShowsTheUsersCardsOfThePeriodSortedAsChosen()
        {
            TestEnvironment.CurrentUser("periods");
            Task task = Data.Task(Data.Project(Data.Client()));
            // Steps back to the culture's first day of the week. For example, a Wednesday (3) with
            // Monday (1) as first day gives (3-1+7)%7 = 2 days back. Adding 7 keeps the result
            // from going negative, as on a Sunday (0): (0-1+7)%7 = 6.
            DateTime monday = DateTime.Now.Date.AddDays(-(((int)DateTime.Now.DayOfWeek - (int)System.Globalization.DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek + 7) % 7));
            Data.Card(task, monday.AddHours(9), 3, "this week long");
            Data.Card(task, monday.AddHours(14), 1, "this week short");
            Data.Card(task, monday.AddDays(-7).AddHours(9), 1, "last week");
            Data.Card(task, monday.AddDays(-400), 1, "long ago");
            // A card made under another user at the same time must not show in this user's list.
            TestEnvironment.CurrentUser("someone else");
            Data.Card(task, monday.AddHours(9), 1, "not mine");
            TestEnvironment.CurrentUser("periods");

            Persistance.Instance.FilterForTimeCards.PeriodFilter = TimeCardsSliderPanel.PeriodFilter.ThisWeek;
            Persistance.Instance.TimeRecordsSorting.Column = SortColumn.Duration;
            SenseListControl list;
            Data.Bind(form => new TimeCardsSliderPanel(form), out list);
            // Sorted by duration, the 1-hour card comes before the 3-hour one. Last week's, older
            // and other users' cards are left out.
            Assert.Equal(new[] { "this week short", "this week long" }, Gui.Items<TimeCardDisplayItem>(list).Select(item => item.TimeCard.Description));

            Persistance.Instance.FilterForTimeCards.PeriodFilter = TimeCardsSliderPanel.PeriodFilter.TwoWeeks;
            Persistance.Instance.TimeRecordsSorting.Column = SortColumn.Date;
            Data.Bind(form => new TimeCardsSliderPanel(form), out list);
            // Two weeks takes in last week's card, and date order puts it first.
            Assert.Equal(new[] { "last week", "this week long", "this week short" }, Gui.Items<TimeCardDisplayItem>(list).Select(item => item.TimeCard.Description));

            Persistance.Instance.FilterForTimeCards.PeriodFilter = TimeCardsSliderPanel.PeriodFilter.ThisMonth;
        }
    }
}
