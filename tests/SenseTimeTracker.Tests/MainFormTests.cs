/*
 * Tests the main form and its screens. It covers how the icon slider turns taps and drags into
 * panels, switching users behind a password prompt, and making, editing and removing users with
 * their working times. It also covers removing a user together with what they own, and the About
 * and Update forms. The slider is driven by calling its public VirtualMouse methods by name with
 * made-up mouse events. The Update form is pointed at a small HTTP server on loopback, set as the
 * default proxy, which answers with a release page built from a given version.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DaldaLix;
using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.Holidays;
using SenseTimeTracker.Main;
using SenseTimeTracker.Misc;
using SenseTimeTracker.Users;
using StedySoft.SenseSDK;
using Xunit;

namespace SenseTimeTracker.Tests
{
    public class MainFormTests
    {
        public MainFormTests()
        {
            TestEnvironment.Ensure();
        }

        private static string Header(Form form)
        {
            // DoEvents lets pending messages run, so the header shows the panel just switched to
            // before its text is read.
            Application.DoEvents();
            return Gui.Controls<SenseHeaderControl>(form).Single().Text;
        }

        private static void Press(SenseSlider slider, string method, int x)
        {
            // Calls the named public slider method with a left-button event at x and a fixed y of
            // 40.
            typeof(SenseSlider).GetMethod(method).Invoke(slider, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, 40, 0) });
        }

        [Fact]
        public void TappingAndDraggingTheSliderSwitchesPanels()
        {
            TestEnvironment.CurrentUser();
            using (var form = new SenseTimeTrackerForm())
            {
                form.Show();
                SenseSlider slider = Gui.Controls<SenseSlider>(form).Single();
                // The slider width of 240 and the 81 pixels an icon are the geometry the positions
                // below rely on.
                Assert.Equal(240, slider.Width);
                Assert.Equal("Time cards", Header(form));

                // 81 pixels an icon; the second icon is tapped.
                Press(slider, "VirtualMouseDown", 120);
                Press(slider, "VirtualMouseUp", 120);
                Assert.Equal(1, slider.SelectedIndex);
                Assert.Equal("Tasks", Header(form));
                // The tasks panel adds a Menu item beside the TimeTracker item.
                Assert.Equal(new[] { "TimeTracker", "Menu" }, form.Menu.MenuItems.Cast<MenuItem>().Select(item => item.Text));

                // The selector is dragged to the far end: the options, which have no menu.
                int selector = slider.SelectedIndex * (240 - 81) / 8 + 40;
                Press(slider, "VirtualMouseDown", selector);
                Press(slider, "VirtualMouseMove", selector + 100);
                // The drag ends on the last pixel, 239, which picks the last of the nine icons,
                // index 8.
                Press(slider, "VirtualMouseMove", 239);
                Press(slider, "VirtualMouseUp", 239);
                Assert.Equal(8, slider.SelectedIndex);
                Assert.Equal("Options", Header(form));
                Assert.Equal(new[] { "TimeTracker" }, form.Menu.MenuItems.Cast<MenuItem>().Select(item => item.Text));

                // The nine icons overflow the slider, so the bar has scrolled with the selector:
                // on the users, x = 230 shows the holidays; at twice the width, with the bar
                // scrolled less, the same x on the holidays shows the reports.
                slider.SelectedIndex = 6;
                Press(slider, "VirtualMouseDown", 230);
                Press(slider, "VirtualMouseUp", 230);
                Assert.Equal("Holidays", Header(form));
                form.ClientSize = new System.Drawing.Size(480, form.ClientSize.Height);
                Press(slider, "VirtualMouseDown", 230);
                Press(slider, "VirtualMouseUp", 230);
                Assert.Equal("Reports", Header(form));

                // Removing icons keeps the selection on an icon that is there, down to the last
                // icon left, and the slider still draws.
                slider.SelectedIndex = 8;
                // With the last icon, index 8, selected, removing icon 0 moves the selection to 7,
                // the last of the eight left; with 0 selected, removing 0 keeps 0.
                slider.RemoveIconAt(0);
                Assert.Equal(7, slider.SelectedIndex);
                slider.SelectedIndex = 0;
                slider.RemoveIconAt(0);
                Assert.Equal(0, slider.SelectedIndex);
                using (var drawn = new System.Drawing.Bitmap(slider.Width, slider.Height))
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(drawn))
                {
                    // The slider is drawn after each removal, so drawing is checked at every count
                    // from seven icons down to one.
                    while (slider.NoOfIcons > 1)
                    {
                        slider.DrawSenseSliderToBuffer(graphics, 0, 0);
                        slider.RemoveIconAt(slider.NoOfIcons - 1);
                    }
                    slider.DrawSenseSliderToBuffer(graphics, 0, 0);
                }
                // With one icon left, a drag still selects index 0.
                Press(slider, "VirtualMouseDown", 40);
                Press(slider, "VirtualMouseMove", 100);
                Press(slider, "VirtualMouseUp", 100);
                Assert.Equal(0, slider.SelectedIndex);
                form.Close();
            }
        }

        [Fact]
        public void ChoosingAnotherUserAsksForTheirPassword()
        {
            User first = TestEnvironment.CurrentUser("switch one");
            User second = TestEnvironment.CurrentUser("switch two");
            // The card is made after both users are set up, and it later shows only under the
            // second user. The this-month filter covers its time of today.
            Data.Card(Data.Task(Data.Project(Data.Client())), DateTime.Now.Date.AddHours(7), 1, "second's card");
            Persistance.Instance.UserId = first.Id;
            Persistance.Instance.FilterForTimeCards.PeriodFilter = SenseTimeTracker.TimeCards.TimeCardsSliderPanel.PeriodFilter.ThisMonth;
            using (var form = new SenseTimeTrackerForm())
            {
                form.Show();
                SenseSlider slider = Gui.Controls<SenseSlider>(form).Single();
                SenseListControl list = Gui.List(form);
                // Index 6 is the users panel, where the second user is focused before each switch.
                slider.SelectedIndex = 6;
                list.FocusedItem = Gui.Item<UserDisplayItem>(list, item => item.UserId == second.Id);

                // A wrong password, then Cancel: the users panel stays.
                using (new Dialogs(
                    Dialogs.Fill(edit => Gui.Type(edit, Gui.TextItem(edit, "Password"), "wrong")),
                    Dialogs.Press(DialogResult.OK),
                    Dialogs.Fill(edit => { }, DialogResult.Cancel)))
                    slider.SelectedIndex = 0;
                Assert.Equal(6, slider.SelectedIndex);
                Assert.Equal(first.Id, Persistance.Instance.UserId);

                list.FocusedItem = Gui.Item<UserDisplayItem>(list, item => item.UserId == second.Id);
                // With the right password the switch goes through, and the time cards list shows
                // only the second user's card.
                using (new Dialogs(Dialogs.Fill(edit => Gui.Type(edit, Gui.TextItem(edit, "Password"), "switch two"))))
                    slider.SelectedIndex = 0;
                Assert.Equal(second.Id, Persistance.Instance.UserId);
                Assert.Equal(new[] { "second's card" }, Gui.Items<SenseTimeTracker.TimeCards.TimeCardDisplayItem>(list).Select(item => item.TimeCard.Description));
                form.Close();
            }
        }

        [Fact]
        public void UsersAreMadeWithWorkingTimesEditedAndRemoved()
        {
            TestEnvironment.CurrentUser();
            SenseListControl list;
            var panel = Data.Bind(form => new UsersSliderPanel(form), out list);
            string name = TestEnvironment.Unique("new user");

            // Three forms in turn. The user form fills name and passwords, opens working times
            // through the More item, adds two entries and taps the first date. The picker form
            // sets the valid-from date and a daily time. The working times form removes the last
            // entry and goes Back.
            using (var dialogs = new Dialogs(
                userForm =>
                {
                    SenseListControl edit = Gui.List(userForm);
                    Gui.Type(edit, Gui.TextItem(edit, "Name"), name);
                    Gui.Type(edit, Gui.TextItem(edit, "Password"), "pw");
                    Gui.Type(edit, Gui.TextItem(edit, "Repeat password"), "pw");
                    Gui.Tap(edit, Gui.Item<SensePanelMoreItem>(edit, item => true));
                    Gui.Click(userForm.Menu.MenuItems[1], "New");
                    Gui.Click(userForm.Menu.MenuItems[1], "New");
                    Gui.Tap(edit, Gui.Items<SensePanelDateTimeItem>(edit).First());
                },
                form =>
                {
                    DateTimePicker[] pickers = Gui.Controls<DateTimePicker>(form).ToArray();
                    pickers[0].Value = new DateTime(2027, 3, 1);
                    // Only the time of day counts here: today at 6.5 hours becomes a daily working
                    // time of 6 hours 30 minutes.
                    pickers[1].Value = DateTime.Today.AddHours(6.5);
                    Dialogs.Press(DialogResult.OK)(form);
                },
                form =>
                {
                    SenseListControl edit = Gui.List(form);
                    edit.FocusedItem = Gui.Items<SensePanelDateTimeItem>(edit).Last();
                    Gui.Click(form.Menu.MenuItems[1], "Remove");
                    Gui.Click(form.Menu, "Back");
                    form.DialogResult = DialogResult.OK;
                }))
            {
                Gui.Click(panel.Menu, "New");
                Assert.Equal(0, dialogs.Unanswered);
            }

            User user = User.Users.Single(u => u.Name == name);
            Assert.Equal(Password.Encrypt("pw"), user.EncryptedPassword);
            // Single shows that one of the two entries added survived the Remove.
            WorkingTime workingTime = WorkingTime.WorkingTimes.Single(w => w.PersonId == user.Id);
            Assert.Equal(new DateTime(2027, 3, 1), workingTime.ValidFrom);
            Assert.Equal(TimeSpan.FromHours(6.5), workingTime.DailyWorkingTime);

            list.FocusedItem = Gui.Item<UserDisplayItem>(list, item => item.UserId == user.Id);
            using (new Dialogs(Dialogs.Fill(edit => Gui.Type(edit, Gui.TextItem(edit, "Name"), name + " renamed"))))
                Gui.Click(panel.Menu, "Edit");
            Assert.Equal(name + " renamed", User.GetUser(user.Id).Name);
            // Editing only the name keeps the stored password.
            Assert.Equal(Password.Encrypt("pw"), User.GetUser(user.Id).EncryptedPassword);

            // With the explanation focused, Yes removes nobody.
            int users = User.Users.Count;
            list.FocusedItem = Gui.Item<SensePanelDividerItem>(list, item => true);
            using (new Dialogs(Dialogs.Press(DialogResult.Yes)))
                Gui.Click(panel.Menu, "Remove");
            Assert.Equal(users, User.Users.Count);

            list.FocusedItem = Gui.Item<UserDisplayItem>(list, item => item.UserId == user.Id);
            using (new Dialogs(Dialogs.Press(DialogResult.Yes)))
                Gui.Click(panel.Menu, "Remove");
            Assert.Null(User.GetUser(user.Id));
            // Removing the user also removes their working times.
            Assert.DoesNotContain(WorkingTime.WorkingTimes, w => w.PersonId == user.Id);
        }

        [Fact]
        public void RemovingAUserWhoOwnsHolidaysAndTasksRemovesThemWithTheUser()
        {
            // The owner is current while the Berlin holidays are reset and the task and first card
            // are made. The second card is made after another user becomes current.
            User owner = TestEnvironment.CurrentUser(TestEnvironment.Unique("owner"));
            SenseListControl list;
            Data.Bind(form => new HolidaysSliderPanel(form), out list).Menu.MenuItems.Cast<MenuItem>().Single(item => item.Text == "Reset to").MenuItems.Cast<MenuItem>().Single(item => item.Text == "Berlin").PerformClick();
            Task task = Data.Task(Data.Project(Data.Client()));
            Data.Card(task, DateTime.Today.AddHours(8), 1);
            TestEnvironment.CurrentUser();
            Data.Card(task, DateTime.Today.AddHours(10), 1);
            var panel = Data.Bind(form => new UsersSliderPanel(form), out list);

            list.FocusedItem = Gui.Item<UserDisplayItem>(list, item => item.UserId == owner.Id);
            // Yes then No: declining the second prompt keeps the owner.
            using (new Dialogs(Dialogs.Press(DialogResult.Yes), Dialogs.Press(DialogResult.No)))
                Gui.Click(panel.Menu, "Remove");
            Assert.NotNull(User.GetUser(owner.Id));

            list.FocusedItem = Gui.Item<UserDisplayItem>(list, item => item.UserId == owner.Id);
            using (var dialogs = new Dialogs(Dialogs.Press(DialogResult.Yes), Dialogs.Press(DialogResult.Yes)))
            {
                Gui.Click(panel.Menu, "Remove");
                Assert.Equal(0, dialogs.Unanswered);
            }
            // Each of these tables has a personId column and must hold no rows for the owner.
            foreach (string table in new[] { "Persons", "Tasks", "TimeRecords", "Holidays", "WorkingTime" })
                Assert.Equal(0, Data.Count("SELECT COUNT(*) FROM " + table + " WHERE personId = @id", owner.Id));
            // The card made under the other user goes too, because its task belonged to the owner.
            Assert.Equal(0, Data.Count("SELECT COUNT(*) FROM TimeRecords WHERE taskId = @id", task.Id));
            // The removal must leave the shared connection closed, because Data.Count above opens
            // it itself.
            Assert.Equal(System.Data.ConnectionState.Closed, DatabaseManager.DbConnection.State);
        }

        [Fact]
        public void AboutClosesOnATapAndUpdateComparesTheReleasePageWithTheProgram()
        {
            using (var about = new AboutForm())
            {
                about.Show();
                // Control.OnClick is protected, so it is called through reflection to stand in for
                // a tap, and the form must be disposed after it.
                typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(about, new object[] { EventArgs.Empty });
                Assert.True(about.IsDisposed);
            }

            // A page naming 1.6 counts as up to date, 1.7 is offered as new, and a page without
            // the download heading cannot be read.
            Assert.Equal("TimeTracker is up to date.", UpdateText("1.6"));
            Assert.StartsWith("A new version is available\rVersion: 1.7", UpdateText("1.7"));
            Assert.Equal("The release page could not be read.", UpdateText(null));
        }

        /// <summary>Opens the Update screen against a release page on loopback, used as the proxy.</summary>
        private static string UpdateText(string release)
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for
            // the proxy address.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var server = new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (var reader = new StreamReader(client.GetStream()))
                {
                    // Request lines are read up to the blank line that ends the headers; the
                    // request itself is ignored.
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    string body = release == null ? "no releases here" :
                        "<h2>Recommended Download</h2><div><a href=\"x\">SenseTimeTracker V" + release + " (release)</a></div>";
                    // The body is ASCII, so its string length equals its byte count in
                    // Content-Length.
                    byte[] response = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
                    client.GetStream().Write(response, 0, response.Length);
                }
            });
            server.Start();
            // The default proxy is swapped for the loopback server so the Update form's request
            // reaches it, and the old proxy is put back in finally.
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            try
            {
                using (var update = new UpdateForm())
                {
                    // newVersionText is a private field read through reflection; the loop waits
                    // while it still holds the checking text.
                    FieldInfo text = typeof(UpdateForm).GetField("newVersionText", BindingFlags.Instance | BindingFlags.NonPublic);
                    update.Show();
                    // Polls with DoEvents for up to 20 seconds, letting the form process messages
                    // while it waits for the reply.
                    DateTime timeout = DateTime.Now.AddSeconds(20);
                    while ((string)text.GetValue(update) == "Checking for a new version..." && DateTime.Now < timeout)
                        Application.DoEvents();
                    update.Close();
                    return (string)text.GetValue(update);
                }
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
                // Waits up to 20 seconds for the server thread before the listener is stopped.
                server.Join(20000);
                listener.Stop();
            }
        }
    }
}
