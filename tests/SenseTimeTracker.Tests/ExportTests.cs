/*
 * Runs ExportForm as a modal dialog whose fields a Dialogs handler sets, then checks the files the
 * export writes to the personal folder. The file names carry week numbers and date ranges. The
 * contents are checked for XML, CSV and the two weekly per-task formats. The constructor removes
 * earlier output, so each test sees only its own files.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.Export;
using SenseTimeTracker.Misc;
using StedySoft.SenseSDK;
using Xunit;

namespace SenseTimeTracker.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// The personal folder, where export files are written and then found by name.
        /// </summary>
        private static readonly string Folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        public ExportTests()
        {
            TestEnvironment.Ensure();
            TestEnvironment.CurrentUser("exporter");
            // Leftover files matching timecard - * are deleted, so the later *.terp listing sees
            // only this test's weeks.
            foreach (string file in Directory.GetFiles(Folder, "timecard - *"))
                File.Delete(file);
        }

        private static void Export(ExportForm.ExportType type, ExportForm.ExportPeriod period, DateTime date)
        {
            // The handler sets type, period and date in the form's list and sets DialogResult to
            // OK, which in WinForms ends the modal ShowDialog.
            using (new Dialogs(form =>
            {
                SenseListControl list = Gui.List(form);
                Gui.Item<SensePanelComboItem>(list, item => item.LabelText == "Export to:").SelectedValue = type;
                Gui.Item<SensePanelComboItem>(list, item => item.LabelText == "Period:").SelectedValue = period;
                Gui.Item<SensePanelDateTimeItem>(list, item => item.LabelText == "Date:").DateTime = date;
                form.DialogResult = DialogResult.OK;
            }))
            using (var form = new ExportForm())
                form.ShowDialog();
        }

        [Fact]
        public void TheWeekOrMonthOfTheDateIsExportedIntoThePersonalFolder()
        {
            Task task = Data.Task(Data.Project(Data.Client("Export, client")));
            // Two cards fall on the Monday and Wednesday of one week and one in the next week, so
            // a week export must cut at the Sunday.
            Data.Card(task, new DateTime(2027, 1, 4, 9, 0, 0), 2, "monday");
            Data.Card(task, new DateTime(2027, 1, 6, 9, 0, 0), 1.5, "wednesday");
            Data.Card(task, new DateTime(2027, 1, 12, 9, 0, 0), 1, "next week");

            Export(ExportForm.ExportType.XML, ExportForm.ExportPeriod.Week, new DateTime(2027, 1, 6));
            string xml = File.ReadAllText(Path.Combine(Folder, "timecard - KW01 - Jan 04, 2027 - Jan 10, 2027.xml"));
            Assert.Contains("monday", xml);
            Assert.Contains("wednesday", xml);
            Assert.DoesNotContain("next week", xml);

            Export(ExportForm.ExportType.CSV, ExportForm.ExportPeriod.Month, new DateTime(2027, 1, 20));
            string[] csv = File.ReadAllLines(Path.Combine(Folder, "timecard - Jan 01, 2027 - Jan 31, 2027.csv"));
            Assert.Equal(4, csv.Length);
            Assert.StartsWith("\"Export, client", csv[1]);
            // The six characters after the quoted name are ,type, which is the client type
            // Data.Client stores.
            Assert.Equal(",type,", csv[1].Substring(csv[1].IndexOf("\",") + 1, 6));

            // TERP: one file a week, a line per task with two cells a day, Monday first.
            Export(ExportForm.ExportType.TERP, ExportForm.ExportPeriod.Month, new DateTime(2027, 1, 20));
            // A month export writes a file only for weeks that hold a card, so this month gives
            // two files in week order.
            string[] weeks = Directory.GetFiles(Folder, "*.terp").Select(Path.GetFileName).OrderBy(name => name).ToArray();
            Assert.Equal(new[] { "timecard - KW01 - Jan 04, 2027 - Jan 10, 2027.terp", "timecard - KW02 - Jan 11, 2027 - Jan 17, 2027.terp" }, weeks);
            string line = File.ReadAllLines(Path.Combine(Folder, weeks[0])).Single(l => l.StartsWith("P1,"));
            // Each day takes two cells, hours then description. Monday holds 2 and monday, Tuesday
            // is empty, Wednesday holds 1.5 and wednesday, and the four days left are empty pairs:
            // fourteen cells after the type.
            Assert.Equal("P1,T1,dev,2,\"monday\",,,1.5,\"wednesday\",,,,,,,,,", line);
            // The chosen export type is kept in Persistance for the next export.
            Assert.Equal(ExportForm.ExportType.TERP, Persistance.Instance.ExportType);

            Export(ExportForm.ExportType.MyTime, ExportForm.ExportPeriod.Week, new DateTime(2027, 1, 6));
            // MyTime writes the same task line as TERP into a .mytm file.
            Assert.Contains("P1,T1,dev,2,\"monday\",,,1.5,\"wednesday\",,,,,,,,,", File.ReadAllLines(Path.Combine(Folder, "timecard - KW01 - Jan 04, 2027 - Jan 10, 2027.mytm")));
        }

        [Fact]
        public void WeekNumbersFollowTheMondayOfTheWeek()
        {
            Task task = Data.Task(Data.Project(Data.Client()));
            // Each card falls in a week that runs over a year's end.
            Data.Card(task, new DateTime(2026, 12, 28, 9, 0, 0), 1);
            Data.Card(task, new DateTime(2024, 12, 31, 9, 0, 0), 1);
            Data.Card(task, new DateTime(2027, 12, 29, 9, 0, 0), 1);

            // The first date given is a Sunday, and the file covers the week from the Monday
            // before it.
            Export(ExportForm.ExportType.XML, ExportForm.ExportPeriod.Week, new DateTime(2027, 1, 3));
            Export(ExportForm.ExportType.XML, ExportForm.ExportPeriod.Week, new DateTime(2024, 12, 31));
            Export(ExportForm.ExportType.XML, ExportForm.ExportPeriod.Week, new DateTime(2027, 12, 29));

            // The week that holds 4 January is week 1, even when it starts in December.
            Assert.True(File.Exists(Path.Combine(Folder, "timecard - KW53 - Dec 28, 2026 - Jan 03, 2027.xml")));
            Assert.True(File.Exists(Path.Combine(Folder, "timecard - KW01 - Dec 30, 2024 - Jan 05, 2025.xml")));
            // This week, which also crosses into the next year, is week 52 of the year its Monday
            // is in.
            Assert.True(File.Exists(Path.Combine(Folder, "timecard - KW52 - Dec 27, 2027 - Jan 02, 2028.xml")));
        }
    }
}
