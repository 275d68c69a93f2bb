/*
 * Turns holiday rules into concrete dates and uses them to estimate how many hours the current
 * user should work on each weekday of a period. A Holiday describes one rule as a fixed date, a
 * weekday counted from a date, or an offset from Easter Sunday, and its static Date method
 * resolves the rule for a given year, calling Easter for the third kind. Estimation walks the
 * period day by day, picks the daily working time in force and asks IsHoliday, which fills a
 * static cache for one year at a time from the user's enabled rows in the Holidays table.
 * ResetHolidays empties that cache, so the next lookup reads the table again. DefaultHolidays
 * supplies a fresh set of rules for German holidays and observances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SenseTimeTracker.Misc;
using System.Data.SqlServerCe;
using SenseTimeTracker.BusinessLayer;

namespace SenseTimeTracker.Holidays
{
    /// <summary>
    /// Apart from the nested Holiday type every member is static, so the holiday cache below is
    /// shared by all callers in the process.
    /// </summary>
    public class Calendar
    {
        /// <summary>
        /// One holiday rule holding the fields Date needs plus display values; it also serves as a
        /// sortable list row through IColumnSortable.
        /// </summary>
        public class Holiday : IColumnSortable
        {
            /// <summary>
            /// Each state has its own bit, so a Region value can name several states with |; for
            /// example Bayern | Saarland gives 0x802, and All sets all sixteen bits.
            /// </summary>
            public enum Regions
            {
                BadenWürtemberg = 0x01,
                Bayern = 0x02,
                Berlin = 0x04,
                Brandenburg = 0x08,
                Bremen = 0x10,
                Hamburg = 0x20,
                Hessen = 0x40,
                Mecklenburg = 0x80,
                Niedersachsen = 0x100,
                NordrheinWestfalen = 0x200,
                RheinlandPfalz = 0x400,
                Saarland = 0x800,
                Sachsen = 0x1000,
                SachsenAnhalt = 0x2000,
                SchleswigHolstein = 0x4000,
                Thueringen = 0x8000,
                All = 0xFFFF
            };

            /// <summary>
            /// Selects which branch of the static Date method resolves the rule and so which of
            /// Day, Month, DayOfWeek and Count it reads.
            /// </summary>
            public enum HolidayType
            {
                [Description("HolidayFixedDate")]
                FixedDate,
                [Description("HolidayDateRelated")]
                DateRelated,
                [Description("HolidayEasterRelated")]
                EasterRelated,
            }

            /// <summary>
            /// A new Holiday starts as a fixed-date rule for 1 January with the whole day taken
            /// off.
            /// </summary>
            private string name = Properties.Resources.HolidayDefaultName;
            private HolidayType holidayType = HolidayType.FixedDate;
            private int day = 1;
            private int month = 1;
            /// <summary>
            /// For DateRelated rules the weekday sought; for EasterRelated rules its number, 0 for
            /// Sunday to 6 for Saturday, is the day offset from Easter Sunday within the week.
            /// </summary>
            private DayOfWeek dayOfWeek;
            /// <summary>
            /// Whole weeks added to the resolved day; negative values move back, as the Shrove and
            /// Advent entries in DefaultHolidays do.
            /// </summary>
            private int count;
            /// <summary>
            /// Percentage of the working day taken off; the default rules use 0, 50 and 100.
            /// </summary>
            private double utilisation = 100.0;
            /// <summary>
            /// Bit combination of Regions values; neither Date nor IsHoliday reads it.
            /// </summary>
            private int region;
            private bool enabled = false;
            private bool fixedHoliday = false;
            private Guid id;

            public string Name
            {
                get
                {
                    return name;
                }
                set
                {
                    name = value;
                }
            }

            public HolidayType Type
            {
                get
                {
                    return holidayType;
                }
                set
                {
                    holidayType = value;
                }
            }

            public int Day
            {
                get
                {
                    return day;
                }
                set
                {
                    day = value;
                }
            }

            public int Month
            {
                get
                {
                    return month;
                }
                set
                {
                    month = value;
                }
            }

            public DayOfWeek DayOfWeek
            {
                get
                {
                    return dayOfWeek;
                }
                set
                {
                    dayOfWeek = value;
                }
            }

            public int Count
            {
                get
                {
                    return count;
                }
                set
                {
                    count = value;
                }
            }

            public double Utilisation
            {
                get
                {
                    return utilisation;
                }
                set
                {
                    utilisation = value;
                }
            }

            public int Region
            {
                get
                {
                    return region;
                }
                set
                {
                    region = value;
                }
            }

            public bool Enabled
            {
                get
                {
                    return enabled;
                }
                set
                {
                    enabled = value;
                }
            }

            public bool Fixed
            {
                get
                {
                    return fixedHoliday;
                }
                set
                {
                    fixedHoliday = value;
                }
            }


            public Guid Id
            {
                get
                {
                    return id;
                }
                set
                {
                    id = value;
                }
            }

            /// <summary>
            /// Resolves this rule for the given year from its own fields; 0 stands for the current
            /// year.
            /// </summary>
            public DateTime Date(int year)
            {
                return Date(year, month, day, dayOfWeek, count, holidayType);
            }

            /// <summary>
            /// IsHoliday calls this form directly with column values from the Holidays table. A day
            /// or month that does not form a valid date makes the DateTime constructor throw.
            /// </summary>
            public static DateTime Date(int year, int month, int day, DayOfWeek dayOfWeek, int count, HolidayType holidayType)
            {
                if (year == 0)
                {
                    year = DateTime.Now.Year;
                }

                switch (holidayType)
                {
                    case HolidayType.FixedDate:
                        return new DateTime(year, month, day);

                    case HolidayType.DateRelated:
                        {

                            DateTime firstPossibleDay = new DateTime(year, month, day);
                            // Subtracting the enum values gives a number from -6 to 6; a Sunday
                            // rule (0) starting on a Wednesday (3) gives -3.
                            int daysDifference = TimeSpan.FromDays(dayOfWeek - firstPossibleDay.DayOfWeek).Days;

                            if (daysDifference < 0)
                            {
                                // Wrapping into 0 to 6 finds the first matching weekday on or
                                // after the start day: -3 becomes 4, the Sunday four days later.
                                daysDifference += 7;
                            }

                            // Count then adds whole weeks, so the rule with Day 1, Month 5, Sunday
                            // and Count 1 lands on the second Sunday on or after 1 May.
                            return firstPossibleDay + TimeSpan.FromDays(daysDifference + (7 * count));
                        }

                    case HolidayType.EasterRelated:
                        // Easter is a Sunday, so the weekday's number is a day offset: Friday (5)
                        // with Count -1 gives Easter minus 2, Thursday (4) with Count 5 gives
                        // Easter plus 39.
                        return Calendar.Easter(year) + TimeSpan.FromDays((int)dayOfWeek + (7 * count));

                    // Reached only for type numbers outside the enum, such as a value cast from a
                    // database row.
                    default:
                        return DateTime.MinValue;
                }
            }

            public string DateFormatted
            {
                get
                {
                    // Always shows the date the rule has in the current year.
                    return Date(0).ToString(Properties.Resources.HolidayDisplayFormat);
                }
            }

            #region IColumnSortable Members

            /// <summary>
            /// Sorting holidays by this or the other throwing columns raises NotSupportedException;
            /// only Date is supported, resolved for the current year.
            /// </summary>
            string IColumnSortable.Type
            {
                get { throw new NotSupportedException(); }
            }

            public string Number
            {
                get { throw new NotSupportedException(); }
            }

            DateTime IColumnSortable.Date
            {
                get { return Date(DateTime.Now.Year); }
            }

            public string Description
            {
                get { throw new NotSupportedException(); }
            }

            public TimeSpan Duration
            {
                get { throw new NotSupportedException(); }
            }

            #endregion
        }

        /// <summary>
        /// Maps each resolved holiday date of the user to its utilisation percentage; keys carry no
        /// time part and, as filled by IsHoliday, were all resolved for one year.
        /// </summary>
        private static Dictionary<DateTime, double> holidays = new Dictionary<DateTime, double>();

        /// <summary>
        /// Needed when the stored holidays or the user change, because IsHoliday otherwise keeps
        /// serving the cached dates until a date from another year is looked up.
        /// </summary>
        public static void ResetHolidays()
        {
            holidays.Clear();
        }

        /// <summary>
        /// Computes Easter Sunday as a day offset from 1 March; 0 stands for the current year.
        /// </summary>
        public static DateTime Easter(int year)
        {
            if (year == 0)
            {
                year = DateTime.Now.Year;
            }

            // For 2024: a = 10, b = 20, l32 = 4, l30 = 13, and m = (190 + 24) % 30 = 4.
            int a = year % 19;
            int b = year / 100;
            int l32 = (8 * b + 13) / 25 - 2;
            int l30 = b - year / 400 - 2;
            int m = (19 * (year % 19) + (15 - l32 + l30) % 30) % 30;

            // Lowering m from 29, and from 28 when a is above 10, keeps m at most 28, so with n at
            // most 6 the offset is at most 55 days and the result never passes 25 April.
            if (m == 28)
            {
                if (a > 10)
                {
                    m = 27;
                }
            }
            else if (m == 29)
            {
                m = 28;
            }

            // n moves the date forward to a Sunday; for 2024 it is (13 + 24 + 0 + 4 + 6) % 7 = 5.
            int n = (l30 + 6 * m + 2 * (year % 4) + 4 * (year % 7) + 6) % 7;
            DateTime start = new DateTime(year, 3, 1);
            // Adding 21 makes 22 March the earliest result; 2024 gives 4 + 5 + 21 = 30 days, which
            // is 31 March.
            return start.AddDays(m + n + 21);

        }

        /// <summary>
        /// Returns expected working hours keyed by date for each weekday from startDate up to but
        /// not including finalDate, with no entry for Saturdays and Sundays. The loop compares full
        /// timestamps, while the keys use the date alone.
        /// </summary>
        public static Dictionary<DateTime, double> Estimation(DateTime startDate, DateTime finalDate)
        {
            
            Dictionary<DateTime, double> result = new Dictionary<DateTime, double>();

            // The query is deferred, so it is filtered and sorted again on each day's pass through
            // the loop.
            IOrderedEnumerable<WorkingTime> availableWorkingTimes =
                from workingTime in WorkingTime.WorkingTimes
                where workingTime.PersonId == Persistance.Instance.UserId
                orderby workingTime.ValidFrom
                select workingTime;

            while (startDate < finalDate)
            {
                // Starts from the default and lets each WorkingTime already valid on this day
                // override it; with the ascending order the last one applied is the most recent.
                TimeSpan dailyWorkingTime = Persistance.Instance.DefaultDailyWorkingTime;

                foreach (WorkingTime workingTime in availableWorkingTimes)
                {
                    if (workingTime.ValidFrom <= startDate)
                    {
                        dailyWorkingTime = workingTime.DailyWorkingTime;
                    }
                    else
                    {
                        // Every later entry also starts after this day, since the list is sorted
                        // by ValidFrom.
                        break;
                    }
                }

                if (startDate.DayOfWeek != DayOfWeek.Saturday && startDate.DayOfWeek != DayOfWeek.Sunday)
                {
                    if (IsHoliday(startDate.Date))
                    {
                        // Utilisation is the percentage of the day taken off. With 8 h, 100 gives
                        // 0 h, 50 gives 4 h and 0 gives the full 8 h. The lookup uses the day's
                        // date, as the cache keys have no time part.
                        result.Add(startDate.Date, dailyWorkingTime.TotalHours * (1 - holidays[startDate.Date] / 100.0));
                    }
                    else
                    {
                        result.Add(startDate.Date, dailyWorkingTime.TotalHours);
                    }
                }

                // Adding a whole day keeps any time part, so each date is visited once and Add
                // never meets a duplicate key.
                startDate += TimeSpan.FromDays(1.0);
                
            }

            return result;
        }

        /// <summary>
        /// Answers from the cache, refilling it for the year of date whenever it is empty.
        /// </summary>
        private static bool IsHoliday(DateTime date)
        {
            if (holidays.Count > 0)
            {
                // Any key stands for the whole cache, as all were resolved for one year; a date in
                // another year discards them.
                if (date.Year != holidays.Keys.ElementAt(0).Year)
                {
                    holidays.Clear();
                }
            }


            // When the user has no enabled holidays the cache stays empty, so each call queries
            // the table again.
            if (holidays.Count == 0)
            {
                SqlCeCommand calendarCmd = new SqlCeCommand("SELECT holidayId, enabled, type, day, month, dayofweek, count, utilisation FROM Holidays WHERE personId=@personId", DatabaseManager.DbConnection);
                calendarCmd.Parameters.Add("personId", Persistance.Instance.UserId);
                // Opens the shared connection only if needed and closes only what it opened,
                // leaving an already open connection as it was.
                bool connectionWasClosed = DatabaseManager.DbConnection.State != System.Data.ConnectionState.Open;
                if(connectionWasClosed)
                    DatabaseManager.DbConnection.Open();

                SqlCeDataReader reader = calendarCmd.ExecuteReader();
                while (reader.Read())
                {
                    // Disabled rows are skipped; region and name are not part of the query, so
                    // every enabled row of the user counts.
                    if ((bool)reader["enabled"])
                    {
                        DateTime holidayDate = Holiday.Date(
                            date.Year, (int)reader["month"],
                            (int)reader["day"],
                            (DayOfWeek)reader["dayofweek"],
                            (int)reader["count"],
                            (Holiday.HolidayType)reader["type"]);

                        // Two rules that resolve to the same day keep the utilisation of the row
                        // read last.
                        holidays[holidayDate] = (int)reader["utilisation"];
                    }
                }
                reader.Dispose();

                if (connectionWasClosed)
                    DatabaseManager.DbConnection.Close();
            }
                
            // The match is exact, so date must have no time part; Estimation passes
            // startDate.Date.
            return holidays.ContainsKey(date);
        }

        /// <summary>
        /// Builds a new array on every call, so callers may change the entries freely. Entries with
        /// Utilisation 0 are listed as days but leave working hours unchanged. The 50.0 entries
        /// halve the day. Advent and the Sunday of the dead count weeks back from the fourth Advent,
        /// the first Sunday on or after 18 December; the day of repentance is the first Wednesday
        /// on or after 16 November.
        /// </summary>
        public static Holiday[] DefaultHolidays
        {
            get
            {
                // Each entry leaves Enabled at its default of false, and fixed-date entries keep
                // the default DayOfWeek and Count, which Date ignores for that type.
                return new Holiday[]{
                new Holiday{Name=Properties.Resources.HolidayNewYearsDay,Day=1,Month=01,Type=Holiday.HolidayType.FixedDate,Utilisation=100.0,Region=(int)Holiday.Regions.All},
                new Holiday{Name=Properties.Resources.HolidayThreeMagisday,Day=6,Month=01,Type=Holiday.HolidayType.FixedDate,Utilisation=100.0,Region=(int)(Holiday.Regions.BadenWürtemberg|Holiday.Regions.Bayern|Holiday.Regions.SachsenAnhalt)},
                new Holiday{Name=Properties.Resources.HolidayValantinesDay,Day=14,Month=2,Type=Holiday.HolidayType.FixedDate,Utilisation=0,Region=(int)Holiday.Regions.All},
                new Holiday{Name=Properties.Resources.HolidayShroveMonday,Type=Holiday.HolidayType.EasterRelated,DayOfWeek=DayOfWeek.Monday,Count=-7,Utilisation=0,Region=(int)Holiday.Regions.NordrheinWestfalen},
                new Holiday{Name=Properties.Resources.HolidayShroveTuesday,Type=Holiday.HolidayType.EasterRelated,DayOfWeek=DayOfWeek.Tuesday,Count=-7,Utilisation=0,Region=(int)Holiday.Regions.NordrheinWestfalen},
                new Holiday{Name=Properties.Resources.HoldayGoodFriday,Type=Holiday.HolidayType.EasterRelated,DayOfWeek=DayOfWeek.Friday,Count=-1,Utilisation=100.0,Region=(int)Holiday.Regions.All},
                new Holiday{Name=Properties.Resources.HolidayEasterSunday,Type=Holiday.HolidayType.EasterRelated,DayOfWeek=DayOfWeek.Sunday,Count=0,Utilisation=100.0,Region=(int)Holiday.Regions.All},
                new Holiday{Name=Properties.Resources.HolidayEasterMonday,Type=Holiday.HolidayType.EasterRelated,DayOfWeek=DayOfWeek.Monday,Count=0,Utilisation=100.0,Region=(int)Holiday.Regions.All},
                new Holiday{Name=Properties.Resources.HolidayLabourDay,Day=1,Month=5,Type=Holiday.HolidayType.FixedDate,Utilisation=100.0,Region=(int)Holiday.Regions.All},
                new Holiday{Name=Properties.Resources.HolidayMothersDay,Type=Holiday.HolidayType.DateRelated,Day=1,Month=5,DayOfWeek=DayOfWeek.Sunday,Count=1,Utilisation=0,Region=(int)Holiday.Regions.All},
                new Holiday{Name=Properties.Resources.HolidayAscensionDay,Type=Holiday.HolidayType.EasterRelated,DayOfWeek=DayOfWeek.Thursday,Count=5,Utilisation=100.0,Region=(int)Holiday.Regions.All},
                new Holiday{Name=Properties.Resources.HolidayWhitSunday,Type=Holiday.HolidayType.EasterRelated,DayOfWeek=DayOfWeek.Sunday,Count=7,Utilisation=100.0,Region=(int)Holiday.Regions.All},
                new Holiday{Name=Properties.Resources.HolidayWhitMonday,Type=Holiday.HolidayType.EasterRelated,DayOfWeek=DayOfWeek.Monday,Count=7,Utilisation=100.0,Region=(int)Holiday.Regions.All},
                new Holiday{Name=Properties.Resources.HolidayCorpusChristi,Type=Holiday.HolidayType.EasterRelated,DayOfWeek=DayOfWeek.Thursday,Count=8,Utilisation=100.0,Region=(int)(Holiday.Regions.BadenWürtemberg | Holiday.Regions.Bayern | Holiday.Regions.Hessen | Holiday.Regions.NordrheinWestfalen | Holiday.Regions.RheinlandPfalz | Holiday.Regions.Saarland | Holiday.Regions.Sachsen | Holiday.Regions.Thueringen)},
                new Holiday{Name=Properties.Resources.HolidayPeaceDay,Day=8,Month=8,Type=Holiday.HolidayType.FixedDate,Utilisation=0,Region=(int)Holiday.Regions.Bayern},
                new Holiday{Name=Properties.Resources.HolidayMariaAscensionDay,Day=15,Month=8,Type=Holiday.HolidayType.FixedDate,Utilisation=100.0,Region=(int)(Holiday.Regions.Bayern | Holiday.Regions.Saarland)},
                new Holiday{Name=Properties.Resources.HolidayThanksgiving,Type=Holiday.HolidayType.DateRelated,Day=1,Month=10,DayOfWeek=DayOfWeek.Sunday,Count=1,Utilisation=0,Region=(int)Holiday.Regions.All},
                new Holiday{Name=Properties.Resources.HolidayGermanUnificationDay,Day=3,Month=10,Type=Holiday.HolidayType.FixedDate,Utilisation=100.0,Region=(int)Holiday.Regions.All},
                new Holiday{Name=Properties.Resources.HolidayReformationDay,Day=31,Month=10,Type=Holiday.HolidayType.FixedDate,Utilisation=100.0,Region=(int)(Holiday.Regions.Brandenburg | Holiday.Regions.Mecklenburg | Holiday.Regions.Sachsen | Holiday.Regions.SachsenAnhalt | Holiday.Regions.Thueringen)},
                new Holiday{Name=Properties.Resources.HolidayAllSaintsDay,Day=1,Month=11,Type=Holiday.HolidayType.FixedDate,Utilisation=100.0,Region=(int)(Holiday.Regions.BadenWürtemberg | Holiday.Regions.Bayern | Holiday.Regions.NordrheinWestfalen | Holiday.Regions.RheinlandPfalz | Holiday.Regions.Saarland)},
                new Holiday {Name=Properties.Resources.HolidayPenanceDay,Type=Holiday.HolidayType.DateRelated,Day=16,Month=11,DayOfWeek=DayOfWeek.Wednesday,Count=0,Utilisation=0,Region=(int)Holiday.Regions.Sachsen },
                new Holiday {Name=Properties.Resources.HolidaySundayCommemorationOfDead,Type=Holiday.HolidayType.DateRelated,Day=18,Month=12,DayOfWeek=DayOfWeek.Sunday,Count=-4,Utilisation=0,Region=(int)Holiday.Regions.All},
                new Holiday {Name=Properties.Resources.HolidayAdventFirst,Type=Holiday.HolidayType.DateRelated,Day=18,Month=12,DayOfWeek=DayOfWeek.Sunday,Count=-3,Utilisation=0,Region=(int)Holiday.Regions.All },
                new Holiday {Name=Properties.Resources.HolidayAdventSecond,Type=Holiday.HolidayType.DateRelated,Day=18,Month=12,DayOfWeek=DayOfWeek.Sunday,Count=-2,Utilisation=0,Region=(int)Holiday.Regions.All},
                new Holiday {Name=Properties.Resources.HolidayAdventThird,Type=Holiday.HolidayType.DateRelated,Day=18,Month=12,DayOfWeek=DayOfWeek.Sunday,Count=-1,Utilisation=0,Region=(int)Holiday.Regions.All},
                new Holiday {Name=Properties.Resources.HolidayAdventFourth,Type=Holiday.HolidayType.DateRelated,Day=18,Month=12,DayOfWeek=DayOfWeek.Sunday,Count=0,Utilisation=0,Region=(int)Holiday.Regions.All},
                new Holiday{Name=Properties.Resources.HolidayChristmasEve,Day=24,Month=12,Type=Holiday.HolidayType.FixedDate,Utilisation=50.0,Region=(int)Holiday.Regions.All},
                new Holiday{Name=Properties.Resources.HolidayChritsmasDay,Day=25,Month=12,Type=Holiday.HolidayType.FixedDate,Utilisation=100.0,Region=(int)Holiday.Regions.All},
                new Holiday{Name=Properties.Resources.HolidayBoxingDay,Day=26,Month=12,Type=Holiday.HolidayType.FixedDate,Utilisation=100.0,Region=(int)Holiday.Regions.All},
                new Holiday{Name=Properties.Resources.HolidayNewYearsEve,Day=31,Month=12,Type=Holiday.HolidayType.FixedDate,Utilisation=50.0,Region=(int)Holiday.Regions.All}
                    
                };
            }
        }
    }
}
