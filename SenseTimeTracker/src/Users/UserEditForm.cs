/*
 * Dialog that edits a User's name and password and, after drilling into a "more" item, the list of
 * that user's working times. Typing in either password box immediately stores the encrypted text
 * on the User, and closing with OK runs validation that can keep the form open. Working times are
 * loaded into a local list on first drill-in and edited only there; PersistWorkingTime writes them
 * back by clearing the user's stored rows and inserting the list. Entering and leaving the
 * drill-in swaps between the working-time menus and the base form's mainMenu.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using StedySoft.SenseSDK;
using System.Linq;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;
using SenseTimeTracker.Misc;

namespace SenseTimeTracker.Users
{
    public class UserEditForm : CommonSenseControls.CommonSenseForm
    {
        /// <summary>
        /// Both password boxes and the name box are created once in the constructor and read again
        /// in OnClosing and IsValid.
        /// </summary>
        readonly SensePanelTextboxItem userNameItem;
        readonly SensePanelTextboxItem userPassword1Item;
        readonly SensePanelTextboxItem userPassword2Item;
        readonly SensePanelMoreItem workingTimeMoreItem;

        readonly MenuItem newWorkingTimeMenuItem;
        MenuItem removeWorkingTimeMenuItem;
        MenuItem newWorkingTimeContextMenuItem;
        MenuItem removeWorkingTimeContextMenuItem;

        private BusinessLayer.User user;
        private MainMenu workingTimeMenu;
        private ContextMenu workingTimeContextMenu;
        /// <summary>
        /// Stays null until the working-time view is first opened; PersistWorkingTime uses null to
        /// mean nothing was edited.
        /// </summary>
        private List<BusinessLayer.WorkingTime> workingTimes;

        private System.ComponentModel.IContainer components;

        public UserEditForm()
        {
            InitializeComponent();
            senseHeaderCtrl.Text = Properties.Resources.UserEditHeader;

            senseListCtrl.AddItem(new SensePanelDividerItem(string.Empty, Properties.Resources.UserDataDescription));
            userNameItem = new SensePanelTextboxItem();
            userNameItem.LabelText = string.Format("{0}:", Properties.Resources.NameLabel);
            userNameItem.Text = string.Empty;
            userNameItem.MaxLength = DatabaseManager.MaxPersonNameLength;
            userNameItem.ShowSeparator = true;
            senseListCtrl.AddItem(userNameItem);

            userPassword1Item = new SensePanelTextboxItem();
            userPassword1Item.LabelText = string.Format("{0}:", Properties.Resources.PasswordLabel);
            userPassword1Item.Text = string.Empty;
            userPassword1Item.PasswordChar = '*';
            userPassword1Item.MaxLength = DatabaseManager.MaxUserPasswordLength;
            userPassword1Item.ShowSeparator = true;
            userPassword1Item.TextChanged += new EventHandler(textBoxPassword_TextChanged);
            senseListCtrl.AddItem(userPassword1Item);

            userPassword2Item = new SensePanelTextboxItem();
            userPassword2Item.LabelText = string.Format("{0}:", Properties.Resources.PasswordRepeatLabel);
            userPassword2Item.Text = string.Empty;
            userPassword2Item.PasswordChar = '*';
            userPassword2Item.MaxLength = DatabaseManager.MaxUserPasswordLength;
            userPassword2Item.ShowSeparator = true;
            userPassword2Item.TextChanged += new EventHandler(textBoxPassword_TextChanged);
            senseListCtrl.AddItem(userPassword2Item);

            workingTimeMoreItem = new SensePanelMoreItem();
            workingTimeMoreItem.PrimaryText = Properties.Resources.WorkingTimeLabel;
            // Showing and hiding the children of the "more" item switch the list between the user
            // fields and the working-time entries.
            senseListCtrl.OnShowItemChildren += new SenseListControl.ShowItemChildrenHandler(senseListControl_OnShowItemChildren);
            senseListCtrl.OnHideItemChildren += new SenseListControl.HideItemChildrenHandler(senseListCtrl_OnHideItemChildren);
            senseListCtrl.AddItem(workingTimeMoreItem);

            SIP.Enable(senseListCtrl.Handle);

            #region CreateMenu
            this.workingTimeMenu = new MainMenu();

            MenuItem backMenuItem = new MenuItem();
            backMenuItem.Text = Properties.Resources.MenuItemBack;
            backMenuItem.Click += new EventHandler(backMenuItem_Click);
            this.workingTimeMenu.MenuItems.Add(backMenuItem);

            MenuItem menuMenuItem = new MenuItem();
            menuMenuItem.Text = Properties.Resources.MenuItemMenu;
            menuMenuItem.Popup += new EventHandler(menuMenuItem_Popup);
            this.workingTimeMenu.MenuItems.Add(menuMenuItem);

            newWorkingTimeMenuItem = new MenuItem();
            newWorkingTimeMenuItem.Text = Properties.Resources.MenuItemNew;
            newWorkingTimeMenuItem.Click += new EventHandler(newWorkingTimeMenuItem_Click);
            menuMenuItem.MenuItems.Add(newWorkingTimeMenuItem);

            removeWorkingTimeMenuItem = new MenuItem();
            removeWorkingTimeMenuItem.Text = Properties.Resources.MenuItemRemove;
            removeWorkingTimeMenuItem.Click += new EventHandler(removeWorkingTimeMenuItem_Click);
            menuMenuItem.MenuItems.Add(removeWorkingTimeMenuItem);

            // The context menu shares the Popup and Click handlers with the main menu, so both
            // offer the same New and Remove actions.
            this.workingTimeContextMenu = new ContextMenu();
            this.workingTimeContextMenu.Popup += new EventHandler(menuMenuItem_Popup);

            newWorkingTimeContextMenuItem = new MenuItem();
            newWorkingTimeContextMenuItem.Text = Properties.Resources.MenuItemNew;
            newWorkingTimeContextMenuItem.Click += new EventHandler(newWorkingTimeMenuItem_Click);
            this.workingTimeContextMenu.MenuItems.Add(newWorkingTimeContextMenuItem);

            removeWorkingTimeContextMenuItem = new MenuItem();
            removeWorkingTimeContextMenuItem.Text = Properties.Resources.MenuItemRemove;
            removeWorkingTimeContextMenuItem.Click += new EventHandler(removeWorkingTimeMenuItem_Click);
            this.workingTimeContextMenu.MenuItems.Add(removeWorkingTimeContextMenuItem);

            #endregion
        }

        /// <summary>
        /// Remove is enabled only while some list item has focus; the remove handler still checks
        /// that the item is a working-time entry.
        /// </summary>
        private void menuMenuItem_Popup(object sender, EventArgs e)
        {
            removeWorkingTimeMenuItem.Enabled = senseListCtrl.FocusedItem != null;
            removeWorkingTimeContextMenuItem.Enabled = senseListCtrl.FocusedItem != null;
        }

        /// <summary>
        /// Reachable only from the working-time menus, which are attached after workingTimes has
        /// been loaded. The new entry is tied to the edited user and shown after rebinding, ordered
        /// by ValidFrom.
        /// </summary>
        private void newWorkingTimeMenuItem_Click(object sender, EventArgs e)
        {
            workingTimes.Add(new BusinessLayer.WorkingTime() { PersonId = user.Id });
            BindWorkingTime();
        }

        private void removeWorkingTimeMenuItem_Click(object sender, EventArgs e)
        {
            // The focused item may be the divider; the as-cast then yields null and nothing is
            // removed, though the list is rebuilt anyway.
            SensePanelDateTimeItem item = senseListCtrl.FocusedItem as SensePanelDateTimeItem;
            if (item != null)
            {
                workingTimes.Remove(item.Tag as BusinessLayer.WorkingTime);
            }
            BindWorkingTime();
        }

        private void backMenuItem_Click(object sender, EventArgs e)
        {
            senseListCtrl.ShowParent();
        }

        public BusinessLayer.User User
        {
            get
            {
                return user;
            }
            set
            {
                user = value;
            }
        }

        /// <summary>
        /// User must be set before the form loads, since its Name fills the name box here; the
        /// password boxes start empty.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            userNameItem.Text = user.Name;
            base.OnLoad(e);
        }

        /// <summary>
        /// Does nothing when the working-time view was never opened, leaving stored rows as they
        /// are. Otherwise all stored rows for the user are deleted and each list entry inserted, so
        /// an empty list removes all of them.
        /// </summary>
        public void PersistWorkingTime()
        {
            if (workingTimes != null)
            {
                BusinessLayer.WorkingTime.Clear(user.Id);
                foreach (BusinessLayer.WorkingTime workingTime in workingTimes)
                {
                    workingTime.Insert();
                }
            }
        }

        /// <summary>
        /// The typed name is copied onto the User whatever the dialog result, so a cancelled dialog
        /// still changes the object the caller passed in.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            user.Name = userNameItem.Text;

            if (DialogResult == DialogResult.OK)
            {
                if (IsValid)
                    user.Name = userNameItem.Text;
                else
                    e.Cancel = true;
            }
            base.OnClosing(e);
        }

        private void senseListControl_OnShowItemChildren(StedySoft.SenseSDK.SenseListControl.ISenseListItem Sender)
        {
            Menu = workingTimeMenu;
            this.senseListCtrl.ContextMenu = workingTimeContextMenu;

            // Loads only once per form; opening the view again keeps the unsaved edits in the
            // local list.
            if (workingTimes == null)
                workingTimes = BusinessLayer.WorkingTime.WorkingTimes.Where(workingTime => workingTime.PersonId == user.Id).ToList();

            BindWorkingTime();
        }

        /// <summary>
        /// Rebuilds the whole list from workingTimes, sorted by ValidFrom. Each entry shows one
        /// DateTime whose date part is ValidFrom and whose time part is the daily working time; for
        /// example, a ValidFrom at midnight plus 8:30 appears as that day at 08:30.
        /// </summary>
        private void BindWorkingTime()
        {
            senseListCtrl.Clear();

            senseListCtrl.AddItem(new SensePanelDividerItem(string.Empty, Properties.Resources.WorkingTimesExplanation));

            foreach (BusinessLayer.WorkingTime workingTime in workingTimes.OrderBy(workingTime => workingTime.ValidFrom))
            {
                SensePanelDateTimeItem item = new SensePanelDateTimeItem();
                item.DateTime = workingTime.ValidFrom + workingTime.DailyWorkingTime;
                item.ShowSeparator = true;
                item.LabelText = string.Format("{0}:", Properties.Resources.DailyWorkingTimeLabel);
                item.OnDateTimeChanged += new SensePanelDateTimeItem.DateTimeChangedEventHandler(item_OnDateTimeChanged);
                // The Tag links the list item back to its WorkingTime for the change and remove
                // handlers.
                item.Tag = workingTime;
                senseListCtrl.AddItem(item);
            }
        }

        /// <summary>
        /// Splits the edited value back into its parts: the date becomes ValidFrom and the time of
        /// day becomes DailyWorkingTime. The list is not rebound, so the displayed order is
        /// refreshed only on the next BindWorkingTime.
        /// </summary>
        private void item_OnDateTimeChanged(object Sender, DateTime DateTime)
        {
            BusinessLayer.WorkingTime workingTime = (Sender as SensePanelDateTimeItem).Tag as BusinessLayer.WorkingTime;
            workingTime.ValidFrom = DateTime.Date;
            workingTime.DailyWorkingTime = DateTime.TimeOfDay;
        }

        /// <summary>
        /// Restores the base form's menu and removes the working-time context menu when leaving the
        /// drill-in.
        /// </summary>
        private void senseListCtrl_OnHideItemChildren(StedySoft.SenseSDK.SenseListControl.ISenseListItem Sender)
        {
            Menu = mainMenu;
            senseListCtrl.ContextMenu = null;
        }

        /// <summary>
        /// Checks run in order and only the first failing one sets the message, which is then shown
        /// in a message box, so reading this property can open a dialog.
        /// </summary>
        private bool IsValid
        {
            get
            {
                string message = string.Empty;

                if (string.IsNullOrEmpty(message) && userNameItem.Text == string.Empty)
                    message = Properties.Resources.DialogMessageUserNameMustNotBeEmpty;

                if (string.IsNullOrEmpty(message) && userPassword1Item.Text != userPassword2Item.Text)
                    message = Properties.Resources.DialogMessagePassWordsDoNotMatch;

                // Empty password boxes pass only when the User already has an encrypted password,
                // so an existing user can be saved without retyping it. Clearing a box after
                // typing empties EncryptedPassword, and then this check fails.
                if (string.IsNullOrEmpty(message) && userPassword1Item.Text == string.Empty && string.IsNullOrEmpty(user.EncryptedPassword))
                    message = Properties.Resources.DialogMessagePasswordMustNotBeEmpty;

                if (!string.IsNullOrEmpty(message))
                    SenseMessageBox.Show(message, Properties.Resources.DialogHeaderUserName, SenseMessageBoxButtons.OK);

                return string.IsNullOrEmpty(message);
            }
        }

        /// <summary>
        /// Either box writes to the same field, so the last edited box wins; a mismatch between the
        /// two is caught later in IsValid. Empty text is stored as an empty string, not encrypted.
        /// </summary>
        private void textBoxPassword_TextChanged(object sender, EventArgs e)
        {
            SensePanelTextboxItem textBoxItem = sender as SensePanelTextboxItem;

            user.EncryptedPassword = string.IsNullOrEmpty(textBoxItem.Text) ?
                string.Empty :
                Password.Encrypt(textBoxItem.Text);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // UserEditForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(480, 696);
            this.Name = "UserEditForm";
            this.Text = "TimeTracker";
            this.ResumeLayout(false);
        }
    }
}
