/*
 * Shows the current user's holidays as a checkbox list and keeps them in the Holidays table of a
 * SQL Server CE database. Bind reads the rows for Persistance.Instance.UserId, passes them through
 * SortFilter and adds one checkbox item per holiday, with the row's holidayId in the item's Tag.
 * The edit, remove and toggle handlers read that Tag back from the focused or sending item. Each
 * handler opens the shared DatabaseManager.DbConnection, runs its commands and closes it again
 * before calling Bind, because Bind opens and closes the same connection itself. Rows marked fixed
 * come from Calendar.DefaultHolidays through the per-region reset menu, and editing or removing
 * one asks for a second confirmation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data.SqlServerCe;

using SenseTimeTracker.Misc;
using SenseTimeTracker.Properties;
using StedySoft.SenseSDK;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;
using SenseTimeTracker.Main;

namespace SenseTimeTracker.Holidays
{
    public class HolidaysSliderPanel : CommonSliderPanel<Calendar.Holiday>
    {
        private MenuItem menuItemResetHolidays;

        public HolidaysSliderPanel(Form form)
            : base(form, "HolidaySmallIcon.png", "HolidayLargeIcon.png", MenuEnty.New | MenuEnty.Edit | MenuEnty.Remove)
        {
            // The sort order is taken from the persisted setting, and the flags limit the sort
            // choices to name and date.
            sorting = Persistance.Instance.HolidaysSorting;
            sortColumns = SortColumn.Name | SortColumn.Date;

            menuItemResetHolidays = new MenuItem();
            menuItemResetHolidays.Text = Resources.MenuItemReset;
            menuItemResetHolidays.Click += MenuItemNewEntry_Click;
            // The reset item hangs off the inherited panel menu and serves as the parent of the
            // region entries added below.
            menuItem.MenuItems.Add(menuItemResetHolidays);

            // Each public static field of Regions gets a reset submenu entry. The field name
            // becomes the menu text, and regionMenuItem_Click parses it back into the region.
            foreach (System.Reflection.FieldInfo field in typeof(Calendar.Holiday.Regions).GetFields(
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                // The All field gets no menu entry.
                if ((Calendar.Holiday.Regions)field.GetValue(null) != Calendar.Holiday.Regions.All)
                {
                    MenuItem regionMenuItem = new MenuItem();
                    regionMenuItem.Text = field.Name;
                    regionMenuItem.Click += new EventHandler(regionMenuItem_Click);
                    menuItemResetHolidays.MenuItems.Add(regionMenuItem);
                }
            }
        }

        public override string Name { get { return Resources.PanelHolidayName; } }

        /// <summary>
        /// A row is written only when the dialog returns OK. It gets a fresh Guid, belongs to the
        /// current user, starts enabled and is never fixed, so the region reset will not delete it.
        /// </summary>
        protected override void MenuItemNewEntry_Click(object sender, EventArgs e)
        {
            using (DialogHelper dialogHelper = new DialogHelper(ownedForm))
            {
                HolidaysEditForm form = new HolidaysEditForm();
                form.Holiday = new Calendar.Holiday();

                if (form.ShowDialog() == DialogResult.OK)
                {
                    SqlCeCommand sqlCeCommand = new SqlCeCommand("INSERT INTO Holidays (holidayId, personId, name, type, day, month, dayofweek, count, utilisation, enabled, fixed) " +
                        "VALUES (@holidayId, @personId, @name, @type, @day, @month, @dayofweek, @count, @utilisation, @enabled, @fixed)", DatabaseManager.DbConnection);
                    sqlCeCommand.Parameters.Add("@holidayId", Guid.NewGuid());
                    sqlCeCommand.Parameters.Add("@personId", Persistance.Instance.UserId);
                    sqlCeCommand.Parameters.Add("@name", form.Holiday.Name);
                    sqlCeCommand.Parameters.Add("@type", form.Holiday.Type);
                    sqlCeCommand.Parameters.Add("@day", form.Holiday.Day);
                    sqlCeCommand.Parameters.Add("@month", form.Holiday.Month);
                    sqlCeCommand.Parameters.Add("@dayofweek", form.Holiday.DayOfWeek);
                    sqlCeCommand.Parameters.Add("@count", form.Holiday.Count);
                    sqlCeCommand.Parameters.Add("@utilisation", form.Holiday.Utilisation);
                    sqlCeCommand.Parameters.Add("@enabled", true);
                    sqlCeCommand.Parameters.Add("@fixed", false);

                    // The connection is open only for this one insert and is closed before Bind,
                    // which opens it again for its own query.
                    DatabaseManager.DbConnection.Open();
                    sqlCeCommand.ExecuteNonQuery();
                    DatabaseManager.DbConnection.Close();

                    this.Bind(senseListControl);
                }
            }
        }

        protected override void MenuItemEditEntry_Click(object sender, EventArgs e)
        {
            SqlCeCommand sqlCeCommand = new SqlCeCommand("SELECT name, type, day, month, dayofweek, count, utilisation, fixed FROM Holidays " +
                "WHERE holidayId = @holidayId", DatabaseManager.DbConnection);
            sqlCeCommand.Parameters.Add("@holidayId", senseListControl.FocusedItem.Tag);

            DatabaseManager.DbConnection.Open();
            SqlCeDataReader reader = sqlCeCommand.ExecuteReader();

            if (reader.Read())
            {
                bool confirmed = true;
                // Answering No here leaves the row untouched, but the list is still rebound below.
                if ((bool)reader["fixed"])
                {
                    confirmed = SenseMessageBox.Show(Resources.DialogModifySystemHolidayQuestion, Resources.DialogHeaderEditHoliday,
                        SenseMessageBoxButtons.YesNo) == DialogResult.Yes;
                }

                if (confirmed)
                {
                    using (DialogHelper dialogHelper = new DialogHelper(ownedForm))
                    {
                        HolidaysEditForm form = new HolidaysEditForm();
                        // Only the fields the dialog edits are loaded; Enabled, Fixed and Id are
                        // not needed because the UPDATE does not write them.
                        form.Holiday = new Calendar.Holiday
                        {
                            Name = reader["name"].ToString(),
                            Type = (Calendar.Holiday.HolidayType)reader["type"],
                            Day = (int)reader["day"],
                            Month = (int)reader["month"],
                            DayOfWeek = (DayOfWeek)reader["dayofweek"],
                            Count = (int)reader["count"],
                            Utilisation = (int)reader["utilisation"]
                        };

                        if (form.ShowDialog() == DialogResult.OK)
                        {
                            sqlCeCommand.CommandText = "UPDATE Holidays SET name = @name, type = @type, day = @day, month = @month, dayofweek = @dayofweek, " +
                                "count = @count, utilisation = @utilisation WHERE holidayId = @holidayId";

                            sqlCeCommand.Parameters.Add("@name", form.Holiday.Name);
                            sqlCeCommand.Parameters.Add("@type", form.Holiday.Type);
                            sqlCeCommand.Parameters.Add("@day", form.Holiday.Day);
                            sqlCeCommand.Parameters.Add("@month", form.Holiday.Month);
                            sqlCeCommand.Parameters.Add("@dayofweek", form.Holiday.DayOfWeek);
                            sqlCeCommand.Parameters.Add("@count", form.Holiday.Count);
                            sqlCeCommand.Parameters.Add("@utilisation", form.Holiday.Utilisation);

                            sqlCeCommand.ExecuteNonQuery();
                        }
                    }
                }
            }

            // The connection is closed on every path, whether the row was found, confirmed and
            // saved or not.
            DatabaseManager.DbConnection.Close();

            this.Bind(senseListControl);
        }

        /// <summary>
        /// Deleting needs one Yes for an ordinary row and two for a fixed one. The first question
        /// comes before the database is touched, so a No costs no query.
        /// </summary>
        protected override void MenuItemRemoveEntry_Click(object sender, EventArgs e)
        {
            DialogResult dialogResult = SenseMessageBox.Show(Resources.DialogDeleteQuestion, Resources.DialogHeaderRemoveHoliday, SenseMessageBoxButtons.YesNo);

            if (dialogResult == DialogResult.Yes)
            {
                SqlCeCommand sqlCeCommand = new SqlCeCommand("SELECT fixed FROM Holidays WHERE holidayId = @holidayId", DatabaseManager.DbConnection);
                sqlCeCommand.Parameters.Add("@holidayId", senseListControl.FocusedItem.Tag);

                DatabaseManager.DbConnection.Open();

                bool confirmed = true;
                if ((bool)sqlCeCommand.ExecuteScalar())
                {
                    confirmed = SenseMessageBox.Show(Resources.DialogRemoveSystemHolidayQuestion, Resources.DialogHeaderRemoveHoliday, 
                        SenseMessageBoxButtons.YesNo) == DialogResult.Yes;
                }

                // The connection is closed while the user may still be deciding, and is opened
                // again only for the DELETE.
                DatabaseManager.DbConnection.Close();

                if(confirmed)
                {
                    // The @holidayId parameter from the SELECT stays on the command and identifies
                    // the row to delete.
                    sqlCeCommand.CommandText = "DELETE FROM Holidays WHERE holidayId = @holidayId";

                    DatabaseManager.DbConnection.Open();
                    sqlCeCommand.ExecuteNonQuery();
                    DatabaseManager.DbConnection.Close();

                    this.Bind(senseListControl);
                }
            }
        }

        /// <summary>
        /// Rebuilds the list from the database after the base class has had its turn. Every handler
        /// in this class ends by calling it, except the checkbox toggle.
        /// </summary>
        public override void Bind(SenseListControl senseListControl)
        {
            base.Bind(senseListControl);

            SqlCeCommand sqlCeCommand = new SqlCeCommand("SELECT holidayId, enabled, name, type, day, month, dayofweek, count, fixed FROM Holidays WHERE personId=@personId", DatabaseManager.DbConnection);
            sqlCeCommand.Parameters.Add("personId", Persistance.Instance.UserId);

            DatabaseManager.DbConnection.Open();
            SqlCeDataReader reader = sqlCeCommand.ExecuteReader();

            List<Calendar.Holiday> list = new List<Calendar.Holiday>();
            while (reader.Read())
            {
                list.Add(new Calendar.Holiday
                {
                    Day = (int)reader["day"],
                    Month = (int)reader["month"],
                    DayOfWeek = (DayOfWeek)reader["dayofweek"],
                    Count = (int)reader["count"],
                    Type = (Calendar.Holiday.HolidayType)reader["type"],
                    Name = reader["name"].ToString(),
                    Enabled = (bool)reader["enabled"],
                    Fixed = (bool)reader["fixed"],
                    Id = (Guid)reader["holidayId"]
                });
            }

            // The list becomes a plain IEnumerable so SortFilter, which takes it by ref, can put a
            // sorted or filtered sequence in its place.
            IEnumerable<Calendar.Holiday> holidays = from holiday in list select holiday;

            SortFilter(ref holidays);

            foreach (Calendar.Holiday holiday in holidays)
            {
                SensePanelCheckboxItem item = new SensePanelCheckboxItem();
                item.PrimaryText = holiday.Name;
                item.SecondaryText = holiday.Date(0).ToShortDateString();
                item.Status = holiday.Enabled ? ItemStatus.On : ItemStatus.Off;
                // Each item gets the handler, so ticking or unticking writes the enabled column
                // straight away without a rebind.
                item.OnStatusChanged += item_OnStatusChanged;
                // Tag holds the database key that the handlers use. Name gets a new Guid string,
                // which gives every item a distinct name on each rebind.
                item.Tag = holiday.Id;
                item.Name = Guid.NewGuid().ToString();

                senseListControl.AddItem(item);
            }

            DatabaseManager.DbConnection.Close();
        }

        public override void BindFilter()
        {
            BindFilter(Resources.HolidaysFilterHeader);
        }

        /// <summary>
        /// Only the enabled column changes. The list is not rebound, because the item already shows
        /// the new state.
        /// </summary>
        void item_OnStatusChanged(object Sender, ItemStatus Status)
        {
            SqlCeCommand sqlCeCommand = new SqlCeCommand("UPDATE Holidays SET enabled = @enabled WHERE holidayId = @holidayId", DatabaseManager.DbConnection);
            sqlCeCommand.Parameters.Add("@enabled", Status == ItemStatus.On);
            sqlCeCommand.Parameters.Add("@holidayId", ((SensePanelCheckboxItem)Sender).Tag);

            DatabaseManager.DbConnection.Open();
            sqlCeCommand.ExecuteNonQuery();
            DatabaseManager.DbConnection.Close();
        }

        /// <summary>
        /// Deletes only the current user's fixed rows and then inserts each default holiday whose
        /// Region bits overlap the chosen region, as enabled and fixed; rows the user created
        /// (fixed false) survive. Example: with region value 2, a holiday with Region 3 gives 3
        /// &amp; 2 = 2 and is inserted, while Region 1 gives 1 &amp; 2 = 0 and is skipped.
        /// </summary>
        private void ResetHolidays(Calendar.Holiday.Regions region)
        {
            SqlCeCommand sqlCeCommand = new SqlCeCommand("DELETE FROM Holidays WHERE personId = @personId AND fixed = @fixed", DatabaseManager.DbConnection);
            sqlCeCommand.Parameters.Add("@personId", Persistance.Instance.UserId);
            sqlCeCommand.Parameters.Add("@fixed", true);

            DatabaseManager.DbConnection.Open();
            sqlCeCommand.ExecuteNonQuery();

            sqlCeCommand.CommandText = "INSERT INTO Holidays (holidayId, personId, name, type, day, month, dayofweek, count, utilisation, enabled, fixed) " +
                "VALUES (@holidayId, @personId, @name, @type, @day, @month, @dayofweek, @count, @utilisation, @enabled, @fixed)";
            // Parameters are added once with null placeholders and then filled for each holiday,
            // so one command serves the whole loop. The @personId parameter from the DELETE stays
            // on the command and is reused.
            sqlCeCommand.Parameters.Add("@holidayId", null);
            sqlCeCommand.Parameters.Add("@name", null);
            sqlCeCommand.Parameters.Add("@type", null);
            sqlCeCommand.Parameters.Add("@day", null);
            sqlCeCommand.Parameters.Add("@month", null);
            sqlCeCommand.Parameters.Add("@dayofweek", null);
            sqlCeCommand.Parameters.Add("@count", null);
            sqlCeCommand.Parameters.Add("@utilisation", null);
            sqlCeCommand.Parameters.Add("@enabled", true);
            sqlCeCommand.Parameters.Add("@fixed", true);

            foreach (Calendar.Holiday holiday in Calendar.DefaultHolidays)
            {
                if ((holiday.Region & (int)region) != 0)
                {
                    sqlCeCommand.Parameters["@holidayId"].Value = Guid.NewGuid();
                    sqlCeCommand.Parameters["@name"].Value = holiday.Name;
                    sqlCeCommand.Parameters["@type"].Value = holiday.Type;
                    sqlCeCommand.Parameters["@day"].Value = holiday.Day;
                    sqlCeCommand.Parameters["@month"].Value = holiday.Month;
                    sqlCeCommand.Parameters["@dayofweek"].Value = holiday.DayOfWeek;
                    sqlCeCommand.Parameters["@count"].Value = holiday.Count;
                    sqlCeCommand.Parameters["@utilisation"].Value = holiday.Utilisation;

                    sqlCeCommand.ExecuteNonQuery();
                }
            }

            DatabaseManager.DbConnection.Close();

            this.Bind(senseListControl);
        }

        private void regionMenuItem_Click(object sender, EventArgs e)
        {
            // The menu text is the Regions field name set in the constructor, and a
            // case-insensitive Enum.Parse turns it back into the value.
            ResetHolidays((Calendar.Holiday.Regions)Enum.Parse(typeof(Calendar.Holiday.Regions), ((MenuItem)sender).Text, true));
        }
    }
}
