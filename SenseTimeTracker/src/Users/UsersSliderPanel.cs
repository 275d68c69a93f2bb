using System.Collections.Generic;
using System.Linq;
using StedySoft.SenseSDK;
using System.Windows.Forms;
using SenseTimeTracker.Main;
using SenseTimeTracker.Misc;
using SenseTimeTracker.Reports;
using SenseTimeTracker.Properties;
using SenseTimeTracker.BusinessLayer;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;

namespace SenseTimeTracker.Users
{
    /// <summary>
    /// User Control displaying a list of registered Users.
    /// </summary>
    public class UsersSliderPanel : CommonSliderPanel<User>
    // MenuEnty.New | MenuEnty.Edit | MenuEnty.Remove
    {
        /// <summary>
        /// Returns the header for the Filter of this Panel
        /// </summary>
        public override string Name { get { return Resources.PanelUsersName; } }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the UsersSliderPanel class.
        /// </summary>
        /// <param name="form">The Forms object of the program by which all dialogs are owned</param>
        public UsersSliderPanel(Form form)
            : base(form, "UserSmallIcon.png", "UserLargeIcon.png", MenuEnty.New | MenuEnty.Edit | MenuEnty.Remove)
        {
            // Users can only be sorted by name.
            sorting = Persistance.Instance.UsersSorting;
            sortColumns = SortColumn.Name;
        }

        #endregion

        #region MenuItem event methods

        /// <summary>
        /// Respons to the creation of a new User.
        /// Displays an edit dialog and updates the view registers of Users.
        /// </summary>
        protected override void MenuItemNewEntry_Click(object sender, System.EventArgs e)
        {
            using (DialogHelper dh = new DialogHelper(this.ownedForm))
            {
                UserEditForm editUserDialog = new UserEditForm();
                editUserDialog.User = new User();
                if (editUserDialog.ShowDialog() == DialogResult.OK)
                {
                    editUserDialog.User.Insert();
                    // Working time is saved after Insert, so the user row exists before its
                    // working time is stored.
                    editUserDialog.PersistWorkingTime();

                    // Update viewed User list
                    Bind(senseListControl);
                }
            }
        }

        /// <summary>
        /// Responds to editing of a User.
        /// Edits the clicked User.
        /// </summary>
        protected override void MenuItemEditEntry_Click(object sender, System.EventArgs e)
        {
            using (DialogHelper dh = new DialogHelper(this.ownedForm))
            {
                // Only a focused UserDisplayItem is edited; anything else does nothing.
                UserDisplayItem udi = this.senseListControl.FocusedItem as UserDisplayItem;
                if (udi != null)
                {
                    UserEditForm editUserDialog = new UserEditForm();
                    // Reloads the user from the database rather than editing the list item's own
                    // fields.
                    editUserDialog.User = User.GetUser(udi.UserId);

                    if (editUserDialog.ShowDialog() == DialogResult.OK)
                    {
                        editUserDialog.User.Update();
                        editUserDialog.PersistWorkingTime();

                        // Update viewed User list
                        Bind(senseListControl);
                    }
                }
            }
        }

        /// <summary>
        /// Responds to the deletion of a User.
        /// The Using the clicked User Guid, this User is deleted.
        /// </summary>
        protected override void MenuItemRemoveEntry_Click(object sender, System.EventArgs e)
        {
            if (SenseMessageBox.Show(Resources.DialogDeleteQuestion, Resources.DialogHeaderRemoveUser, SenseMessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                UserDisplayItem udi = this.senseListControl.FocusedItem as UserDisplayItem;
                // As in the edit handler, only a focused user is removed.
                if (udi == null)
                    return;
                User.Delete(udi.UserId);
                // Update viewed User list
                Bind(senseListControl);
            }
        }

        #endregion

        public override void Bind(SenseListControl senseListControl)
        {
            base.Bind(senseListControl);

            senseListControl.AddItem(new SensePanelDividerItem(string.Empty, Resources.UsersExplanation));

            // Unlike projects, users have no filter, so every user is listed.
            IEnumerable<User> users = from user in User.Users select user;

            SortFilter(ref users);

            foreach (User user in users)
            {
                // The item keeps only the id and name, so later edits must fetch the full user
                // again.
                senseListControl.AddItem(new UserDisplayItem { UserId = user.Id, UserName = user.Name });
            }
        }

        /// <summary>
        /// Binds the filter part of the panel
        /// </summary>
        public override void BindFilter()
        {
            BindFilter(Resources.UsersFilterHeader);
        }

    }
}
