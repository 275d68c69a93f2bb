/*
 * Exercises the holidays panel through its menu: it resets the list to a region's defaults,
 * toggles a holiday's checkbox, adds a date-related holiday, and edits its week count. It then
 * renames and removes a system holiday. After each change the panel's list or the Holidays table
 * is read back, and the test ends by resetting the holidays.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SenseTimeTracker.Holidays;
using SenseTimeTracker.Misc;
using StedySoft.SenseSDK;
using Xunit;

namespace SenseTimeTracker.Tests
{
    public class HolidayTests
    {
        public HolidayTests()
        {
            TestEnvironment.Ensure();
            TestEnvironment.CurrentUser("holidays");
        }

        [Fact]
        public void HolidaysAreResetToARegionToggledAddedEditedAndRemoved()
        {
            SenseListControl list;
            var panel = Data.Bind(form => new HolidaysSliderPanel(form), out list);
            // Reset to is a submenu of regions, and its Bayern item is clicked directly.
            panel.Menu.MenuItems.Cast<MenuItem>().Single(item => item.Text == "Reset to").MenuItems.Cast<MenuItem>().Single(item => item.Text == "Bayern").PerformClick();
            // The expected names are the defaults whose Region bit mask includes Bayern, sorted by
            // name, and the panel must list them in that order.
            string[] bavarian = Calendar.DefaultHolidays.Where(h => (h.Region & (int)Calendar.Holiday.Regions.Bayern) != 0).Select(h => h.Name).OrderBy(n => n).ToArray();
            Assert.Equal(bavarian, Gui.Items<SensePanelCheckboxItem>(list).Select(item => item.PrimaryText));
            // At least one default is outside Bayern, so the region filter really drops holidays.
            Assert.DoesNotContain("Reformation Day", bavarian);

            // A tap on a box stores it.
            SensePanelCheckboxItem epiphany = Gui.Item<SensePanelCheckboxItem>(list, item => item.PrimaryText == "Epiphany");
            Gui.Tap(list, epiphany);
            // The panel is bound again, so the unchecked state read back comes from storage, not
            // from the tapped control.
            panel.Bind(list);
            Assert.Equal(ItemStatus.Off, Gui.Item<SensePanelCheckboxItem>(list, item => item.PrimaryText == "Epiphany").Status);

            using (new Dialogs(Dialogs.Fill(edit =>
            {
                Gui.Type(edit, Gui.TextItem(edit, "Name"), "Company day");
                Gui.Item<SensePanelComboItem>(edit, item => item.LabelText == "Type:").SelectedValue = Calendar.Holiday.HolidayType.DateRelated;
                Gui.Item<SensePanelComboItem>(edit, item => item.LabelText == "Weekday:").SelectedValue = DayOfWeek.Friday;
                // Right on the weeks field adds one and Left on utilisation takes one off, which
                // gives a count of 1 and a utilisation of 99.
                Gui.Key(edit, Gui.Item<SensePanelNumericItem>(edit, item => item.PrimaryText == "Weeks after:"), Keys.Right);
                Gui.Key(edit, Gui.Item<SensePanelNumericItem>(edit, item => item.PrimaryText == "Utilisation (%):"), Keys.Left);
            })))
                Gui.Click(panel.Menu, "New");
            SensePanelCheckboxItem added = Gui.Item<SensePanelCheckboxItem>(list, item => item.PrimaryText == "Company day");
            // The secondary text must match the date the Date helper computes for a Friday one
            // week on.
            Assert.Equal(Calendar.Holiday.Date(0, 1, 1, DayOfWeek.Friday, 1, Calendar.Holiday.HolidayType.DateRelated).ToShortDateString(), added.SecondaryText);
            // Data.Count converts the single utilisation value as it would a count.
            Assert.Equal(99, Data.Count("SELECT utilisation FROM Holidays WHERE holidayId = @id", (Guid)added.Tag));

            // Editing shows the stored count, and + counts on from it.
            list.FocusedItem = added;
            using (new Dialogs(Dialogs.Fill(edit =>
            {
                SensePanelNumericItem count = Gui.Item<SensePanelNumericItem>(edit, item => item.PrimaryText == "Weeks after:");
                Assert.Equal(1, count.Value);
                Gui.Key(edit, count, Keys.Right);
            })))
                Gui.Click(panel.Menu, "Edit");
            // One more Right on the stored 1 gives 2.
            Assert.Equal(2, Data.Count("SELECT count FROM Holidays WHERE holidayId = @id", (Guid)added.Tag));

            // A system holiday asks before it is changed, then before it is removed, twice.
            list.FocusedItem = Gui.Item<SensePanelCheckboxItem>(list, item => item.PrimaryText == "Boxing Day");
            // Boxing Day is a system holiday. The first handler answers the prompt, and the second
            // renames it.
            using (new Dialogs(Dialogs.Press(DialogResult.Yes), Dialogs.Fill(edit => Gui.Type(edit, Gui.TextItem(edit, "Name"), "Second Christmas Day"))))
                Gui.Click(panel.Menu, "Edit");
            list.FocusedItem = Gui.Item<SensePanelCheckboxItem>(list, item => item.PrimaryText == "Second Christmas Day");
            using (var dialogs = new Dialogs(Dialogs.Press(DialogResult.Yes), Dialogs.Press(DialogResult.Yes)))
            {
                Gui.Click(panel.Menu, "Remove");
                Assert.Equal(0, dialogs.Unanswered);
            }
            // No holiday whose name contains Christmas Day is left besides Christmas Day itself,
            // so the renamed one is gone.
            Assert.DoesNotContain(Gui.Items<SensePanelCheckboxItem>(list), item => item.PrimaryText.Contains("Christmas Day") && item.PrimaryText != "Christmas Day");
            Calendar.ResetHolidays();
        }
    }
}
