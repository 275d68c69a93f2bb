/*
 * Starts the main form on a database with no users and answers the account dialogs it raises. It
 * checks that the entered account is stored with its encrypted password and made the current user,
 * and that the form then opens on the time cards. The test sits in its own collection and asserts
 * first that the user table is empty.
 */
using System.Linq;
using System.Windows.Forms;
using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.Main;
using SenseTimeTracker.Misc;
using StedySoft.SenseSDK;
using Xunit;

namespace SenseTimeTracker.Tests
{
    [Collection("0 First start")]
    public class FirstStartTests
    {
        public FirstStartTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void AnEmptyDatabaseAsksForAnAccountAndOpensTheTimeCards()
        {
            Assert.Empty(User.Users);

            // An empty name and two different passwords are refused; then the account is made.
            using (var dialogs = new Dialogs(
                Dialogs.Press(DialogResult.OK),
                Dialogs.Fill(list => { }),
                Dialogs.Press(DialogResult.OK),
                Dialogs.Fill(list =>
                {
                    Gui.Type(list, Gui.TextItem(list, "Name"), "first");
                    Gui.Type(list, Gui.TextItem(list, "Password"), "one");
                    Gui.Type(list, Gui.TextItem(list, "Repeat password"), "two");
                }),
                Dialogs.Press(DialogResult.OK),
                Dialogs.Fill(list => Gui.Type(list, Gui.TextItem(list, "Repeat password"), "one"))))
            using (var form = new SenseTimeTrackerForm())
            {
                // All of these dialogs come from the constructor, before the form is shown.
                Assert.Equal(0, dialogs.Unanswered);
                form.Show();
                Application.DoEvents();
                Assert.Equal("Time cards", Gui.Controls<SenseHeaderControl>(form).First().Text);
                form.Close();
            }

            User user = User.Users.Single();
            Assert.Equal("first", user.Name);
            // The stored password must equal Password.Encrypt of the typed text.
            Assert.Equal(Password.Encrypt("one"), user.EncryptedPassword);
            Assert.Equal(user.Id, Persistance.Instance.UserId);
        }
    }
}
