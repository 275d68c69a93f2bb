/*
 * Checks the calendar arithmetic: Easter dates, the default holiday rules for one year, and the
 * working-hour estimation, which combines a user's working time with the holidays chosen through
 * the holidays panel's preset menu. The constructor runs TestEnvironment.Ensure, and xUnit builds
 * a new instance for every test.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.Holidays;
using SenseTimeTracker.Misc;
using StedySoft.SenseSDK;
using Xunit;

namespace SenseTimeTracker.Tests
{
    public class CalendarTests
    {
        public CalendarTests()
        {
            TestEnvironment.Ensure();
        }

        /// <summary>
        /// The cases include 22 March and 25 April, the earliest and latest dates Easter Sunday can
        /// take.
        /// </summary>
        [Theory]
        [InlineData(2024, 3, 31)]
        [InlineData(2025, 4, 20)]
        [InlineData(2026, 4, 5)]
        [InlineData(2038, 4, 25)]
        [InlineData(2285, 3, 22)]
        public void EasterSunday(int year, int month, int day)
        {
            Assert.Equal(new DateTime(year, month, day), Calendar.Easter(year));
        }

        [Fact]
        public void HolidaysFallOnTheirDates()
        {
            Calendar.Holiday[] holidays = Calendar.DefaultHolidays;
            // Single throws unless exactly one default holiday has the name, so each lookup also
            // checks that the name is there once. Expected values: Good Friday two days before
            // Easter (5 April), Ascension 39 days after, Day of Repentance eleven days before
            // First Advent.
            Func<string, DateTime> date = name => holidays.Single(h => h.Name == name).Date(2026);
            Assert.Equal(new DateTime(2026, 4, 3), date("Good Friday"));
            Assert.Equal(new DateTime(2026, 5, 14), date("Ascension Day"));
            Assert.Equal(new DateTime(2026, 5, 10), date("Mother's Day"));
            Assert.Equal(new DateTime(2026, 11, 29), date("First Advent"));
            Assert.Equal(new DateTime(2026, 11, 18), date("Day of Repentance"));
        }

        [Fact]
        public void EstimationCountsWeekdaysByWorkingTimeLessEnabledHolidays()
        {
            User user = TestEnvironment.CurrentUser("estimation");
            // From 27 December on the user works 6 h a day; the assertions expect 8 h on earlier
            // days.
            new WorkingTime { PersonId = user.Id, ValidFrom = new DateTime(2029, 12, 27), DailyWorkingTime = TimeSpan.FromHours(6) }.Insert();
            SenseListControl list;
            var panel = Data.Bind(form => new HolidaysSliderPanel(form), out list);
            Calendar.ResetHolidays();

            // Without holidays: Monday 17 December 2029 to Monday 31 December, 11 weekdays,
            // 8 h each before the 27th and 6 h from then on.
            var estimation = Calendar.Estimation(new DateTime(2029, 12, 17), new DateTime(2030, 1, 1));
            // Eleven weekdays with no holidays means the end date, Tuesday 1 January, is not
            // counted.
            Assert.Equal(11, estimation.Count);
            Assert.Equal(8 * 8 + 3 * 6, estimation.Values.Sum());

            // Christmas Eve and New Year's Eve take half a day, the Christmas days a whole one.
            panel.Menu.MenuItems.Cast<MenuItem>().Single(item => item.Text == "Reset to").MenuItems.Cast<MenuItem>().Single(item => item.Text == "Hamburg").PerformClick();
            Calendar.ResetHolidays();
            estimation = Calendar.Estimation(new DateTime(2029, 12, 17), new DateTime(2030, 1, 1));
            // Traced: 5 × 8 for the first week, 4 on Christmas Eve, 0 on both Christmas days, 6 on
            // the 27th and 28th, 3 on New Year's Eve, 59 hours in all.
            Assert.Equal(5 * 8 + 4 + 0 + 0 + 6 + 6 + 3, estimation.Values.Sum());
            // A start with a time of day counts the same holidays.
            Assert.Equal(estimation.Values.Sum(), Calendar.Estimation(new DateTime(2029, 12, 17, 9, 0, 0), new DateTime(2030, 1, 1)).Values.Sum());
            Calendar.ResetHolidays();
        }
    }
}
