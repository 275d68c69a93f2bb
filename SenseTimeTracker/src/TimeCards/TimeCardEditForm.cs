/*
 * Lets the user edit one TimeCard in a scrolling list of panel items: client, project and task
 * pickers, start and end time pickers, a description box and a details box. The caller sets
 * TimeRecord and ConsiderCompletedTasks before showing the form. OnLoad then calls Bind, which
 * fills the client, project and task lists in that order, each filtered by the choice above it,
 * and loads the card's values into the controls. Changing the client or project rebuilds the lists
 * below it. Time changes snap to quarter hours and keep the end no earlier than the start, and for
 * a new card a task change fills in that task's default description. When the form closes with
 * DialogResult.OK, OnClosing copies the controls back into the same TimeCard object.
 */
namespace SenseTimeTracker.TimeCards
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using StedySoft.SenseSDK;
    using StedySoft.SenseSDK.DrawingCE.SenseAPIs;
    using SenseTimeTracker.BusinessLayer;
    using SenseTimeTracker.CommonSenseControls;
    using SenseTimeTracker.Misc;
    using SenseTimeTracker.Properties;

    /// <summary>
    /// Form for editing time record
    /// </summary>
    public class TimeCardEditForm : CommonSenseForm
    {
        /// <summary>
        /// Set the first time Bind enables the soft input panel for the list control, so Bind does
        /// not enable it twice on one form.
        /// </summary>
        bool sipInitialized;
        /// <summary>
        /// The card being edited. It is set through TimeRecord before the form loads, because Bind
        /// and the handlers dereference it.
        /// </summary>
        private TimeCard timeCard;
        /// <summary>
        /// Passed unchanged to every Binder.BindCombobox call, so it decides whether completed
        /// tasks appear in the lists when they are built.
        /// </summary>
        private bool considerCompletedTasks;
        private SensePanelComboItem clientComboBoxItem;
        private SensePanelComboItem projectComboBoxItem;
        private SensePanelComboItem taskComboBoxItem;
        private SensePanelDateTimeItem taskStartDateTimeItem;
        private SensePanelDateTimeItem taskFinalDateTimeItem;
        private SensePanelTextboxItem taskDescriptionItem;
        private SensePanelTextboxItem taskDetailsItem;
        /// <summary>
        /// True only while the code itself writes the description, in Bind and in the task handler,
        /// so that taskDescriptionItem_TextChanged leaves NewCard alone.
        /// </summary>
        private bool autoDescription;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Constructor which we use to create time record editing form
        /// </summary>
        public TimeCardEditForm()
        {
            this.InitializeComponent();

            this.senseHeaderCtrl.Text = Resources.TimeCardEditHeader;
            // The panel items are created and wired here, but they are not added to senseListCtrl
            // until Bind runs on load.
            this.clientComboBoxItem = new SensePanelComboItem();
            this.clientComboBoxItem.LabelText = string.Format("{0}:", Resources.ClientLabel);
            this.clientComboBoxItem.ShowSeparator = true;
            this.clientComboBoxItem.OnSelectedValueChanged += new SensePanelComboItem.SelectedValueChangedEventHandler(clientComboBoxItem_OnSelectedValueChanged);

            this.projectComboBoxItem = new SensePanelComboItem();
            this.projectComboBoxItem.LabelText = string.Format("{0}:", Resources.ProjectLabel);
            this.projectComboBoxItem.ShowSeparator = true;
            this.projectComboBoxItem.OnSelectedValueChanged += new SensePanelComboItem.SelectedValueChangedEventHandler(projectComboBoxItem_OnSelectedValueChanged);

            this.taskComboBoxItem = new SensePanelComboItem();
            this.taskComboBoxItem.LabelText = string.Format("{0}:", Resources.TaskLabel);
            this.taskComboBoxItem.ShowSeparator = true;
            this.taskComboBoxItem.OnSelectedValueChanged += new SensePanelComboItem.SelectedValueChangedEventHandler(taskComboBoxItem_OnSelectedValueChanged);

            this.taskStartDateTimeItem = new SensePanelDateTimeItem();
            this.taskStartDateTimeItem.LabelText = string.Format("{0}:", Resources.StartTimeLabel);
            this.taskStartDateTimeItem.ShowSeparator = true;
            this.taskStartDateTimeItem.OnDateTimeChanged += new SensePanelDateTimeItem.DateTimeChangedEventHandler(taskStartDateTimeItem_OnDateTimeChanged);

            this.taskFinalDateTimeItem = new SensePanelDateTimeItem();
            this.taskFinalDateTimeItem.LabelText = string.Format("{0}:", Resources.FinalTimeLabel);
            this.taskFinalDateTimeItem.ShowSeparator = true;
            this.taskFinalDateTimeItem.OnDateTimeChanged += new SensePanelDateTimeItem.DateTimeChangedEventHandler(taskFinalDateTimeItem_OnDateTimeChanged);

            this.taskDescriptionItem = new SensePanelTextboxItem();
            this.taskDescriptionItem.LabelText = string.Format("{0}:", Resources.DescriptionLabel);
            this.taskDescriptionItem.Text = string.Empty;
            // The limits come from DatabaseManager, so typed text cannot exceed the lengths it
            // defines.
            this.taskDescriptionItem.MaxLength = DatabaseManager.MaxTimeCardDescriptionLength;
            this.taskDescriptionItem.ShowSeparator = true;
            this.taskDescriptionItem.TextChanged += new EventHandler(taskDescriptionItem_TextChanged);

            // No TextChanged handler is attached to the details box, so editing details does not
            // clear NewCard; only description edits do.
            this.taskDetailsItem = new SensePanelTextboxItem();
            this.taskDetailsItem.LabelText = string.Format("{0}:", Resources.DetailsLabel);
            this.taskDetailsItem.Multiline = true;
            this.taskDetailsItem.Height = 200;
            this.taskDetailsItem.MaxLength = DatabaseManager.MaxTimeCardDetailsLength;
            this.taskDetailsItem.Text = string.Empty;
            this.taskDetailsItem.ShowSeparator = true;
        }

        /// <summary>
        /// Any edit the user makes clears NewCard, so later task changes no longer overwrite the
        /// description. Changes made by taskComboBoxItem_OnSelectedValueChanged are excluded by the
        /// autoDescription flag.
        /// </summary>
        void taskDescriptionItem_TextChanged(object sender, EventArgs e)
        {
            if (this.autoDescription == false)
            {
                this.timeCard.NewCard = false;
            }
        }

        /// <summary>
        /// Gets or sets edited time record
        /// </summary>
        public TimeCard TimeRecord
        {
            get
            {
                return this.timeCard;
            }
            set
            {
                // Nothing is refreshed here. The controls show the card only if it is set before
                // OnLoad calls Bind.
                this.timeCard = value;
            }
        }

        /// <summary>
        /// Gets or sets whether to consider completed tasks.
        /// </summary>
        /// <remarks>
        /// When value is set to <c>true</c> then in all lists completed tasks are included.
        /// When value is set to <c>false</c> then completed tasks are excluded.
        /// </remarks>
        public bool ConsiderCompletedTasks
        {
            get
            {
                return this.considerCompletedTasks;
            }
            set
            {
                // Takes effect on the next list build: in Bind at load, or when a client or
                // project change rebuilds the lists below it.
                this.considerCompletedTasks = value;
            }
        }

        /// <summary>
        /// Snaps the new start to a quarter hour, then keeps the end no earlier than the start. The
        /// end is first moved onto the start's date, keeping its own time of day; if it is still
        /// earlier, it becomes equal to the start. For example, a start of 10:00 with an end of
        /// 09:00 the day before gives 09:00 on the start's day, which is still earlier, so the end
        /// becomes 10:00. An end of 11:00 the day before simply becomes 11:00 that day.
        /// </summary>
        void taskStartDateTimeItem_OnDateTimeChanged(object Sender, DateTime DateTime)
        {
            this.AdjustToQuarterOfAnHour(this.taskStartDateTimeItem);
            if (this.taskFinalDateTimeItem.DateTime < this.taskStartDateTimeItem.DateTime)
            {
                this.taskFinalDateTimeItem.DateTime = this.taskStartDateTimeItem.DateTime.Date + this.taskFinalDateTimeItem.DateTime.TimeOfDay;
            }

            if (this.taskFinalDateTimeItem.DateTime < this.taskStartDateTimeItem.DateTime)
            {
                this.taskFinalDateTimeItem.DateTime = this.taskStartDateTimeItem.DateTime;
            }
        }

        /// <summary>
        /// Mirrors the start handler. The end is snapped, and a start left later than the end is
        /// moved onto the end's date, then set equal to the end if it is still later. An end
        /// changed to 08:00 with a start of 09:30 on the same day leaves the date step with no
        /// effect, so the start becomes 08:00.
        /// </summary>
        void taskFinalDateTimeItem_OnDateTimeChanged(object Sender, DateTime DateTime)
        {
            this.AdjustToQuarterOfAnHour(this.taskFinalDateTimeItem);
            if (this.taskFinalDateTimeItem.DateTime < this.taskStartDateTimeItem.DateTime)
            {
                this.taskStartDateTimeItem.DateTime = this.taskFinalDateTimeItem.DateTime.Date + this.taskStartDateTimeItem.DateTime.TimeOfDay;
            }

            if (this.taskFinalDateTimeItem.DateTime < this.taskStartDateTimeItem.DateTime)
            {
                this.taskStartDateTimeItem.DateTime = this.taskFinalDateTimeItem.DateTime;
            }
        }

        /// <summary>
        /// Adjusts time of the date time picker to quarters of an hour.
        /// </summary>
        /// <param name="dateTimePicker">DateTime picker to adjust</param>
        private void AdjustToQuarterOfAnHour(SensePanelDateTimeItem dateTimePicker)
        {
            DateTime before = dateTimePicker.DateTime;
            // The minute's remainder by 15 picks the step. A remainder of 1 is treated as a
            // one-minute step up from a quarter and jumps to the next quarter, so 10:16 becomes
            // 10:30 and a typed 10:01 becomes 10:15. Any other remainder rounds down, so 10:37
            // becomes 10:30, and a time already on a quarter is left as it is.
            switch (before.Minute % 15)
            {
                case 1:
                    dateTimePicker.DateTime += TimeSpan.FromMinutes(14);
                    break;
                // The 14-minute step back from xx:59 lands on xx:45, the quarter below it, whether
                // the hour changed with the step (10:00 down to 9:59) or the time was typed.
                case 14:
                    dateTimePicker.DateTime -= TimeSpan.FromMinutes(14);
                    break;
                default:
                    dateTimePicker.DateTime -= TimeSpan.FromMinutes(dateTimePicker.DateTime.Minute % 15);
                    break;
            }
        }

        /// <summary>
        /// Stores the chosen client on the card and rebuilds the project list for it. The card's
        /// current project is kept if the new list contains it; otherwise the first entry is
        /// selected and written to the card.
        /// </summary>
        private void clientComboBoxItem_OnSelectedValueChanged(object Sender, object Value)
        {
            this.timeCard.Client = (Guid)Value;
            this.projectComboBoxItem.Items.Clear();
            // Uses Guid.Empty as the project argument, the same call Bind uses to fill the project
            // list.
            Binder.BindCombobox(this.projectComboBoxItem.Items, this.timeCard.Client, Guid.Empty, false, this.considerCompletedTasks);
            this.projectComboBoxItem.SelectedValue = this.timeCard.Project;
            if (this.projectComboBoxItem.SelectedIndex == -1)
            {
                this.projectComboBoxItem.SelectedIndex = 0;
                this.timeCard.Project = (Guid)this.projectComboBoxItem.Items[0].Value;
            }
        }

        /// <summary>
        /// Same pattern one level down. The task list is rebuilt for the card's client and the
        /// chosen project, keeping the card's task when it is listed and falling back to the first
        /// entry otherwise.
        /// </summary>
        private void projectComboBoxItem_OnSelectedValueChanged(object Sender, object Value)
        {
            this.timeCard.Project = (Guid)Value;
            this.taskComboBoxItem.Items.Clear();
            Binder.BindCombobox(this.taskComboBoxItem.Items, this.timeCard.Client, this.timeCard.Project, false, this.considerCompletedTasks);
            this.taskComboBoxItem.SelectedValue = this.timeCard.Task;
            if (this.taskComboBoxItem.SelectedIndex == -1)
            {
                this.taskComboBoxItem.SelectedIndex = 0;
                this.timeCard.Task = (Guid)this.taskComboBoxItem.Items[0].Value;
            }
        }

        /// <summary>
        /// For a new card, every task change replaces the description with that task's default,
        /// unless the AllTasksId entry is the one selected. autoDescription is raised around the
        /// assignment so that taskDescriptionItem_TextChanged does not count it as a user edit.
        /// </summary>
        private void taskComboBoxItem_OnSelectedValueChanged(object Sender, object Value)
        {
            if (this.timeCard.NewCard)
            {
                // overrides the description
                if ((Guid)this.taskComboBoxItem.SelectedValue != DatabaseManager.AllTasksId)
                {
                    this.autoDescription = true;
                    // Any TextChanged raised by this write sees autoDescription as true. NewCard
                    // therefore stays set, and the next task change can replace the description
                    // again.
                    this.taskDescriptionItem.Text = Task.GetTask((Guid)this.taskComboBoxItem.SelectedValue).DefaultDescription;
                    this.autoDescription = false;
                }
            }
        }

        /// <summary>
        /// <see cref="System.Windows.Forms.Form.OnLoad" />
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // Bind runs before base.OnLoad so the lists and fields are filled before any Load
            // event handlers run.
            this.Bind();

            base.OnLoad(e);
        }

        /// <summary>
        /// Binds data to combo boxes and to the fields
        /// </summary>
        private void Bind()
        {
            // Passing Guid.Empty for both client and project builds the top-level client list. If
            // that list is empty, the form sets DialogResult.Cancel and stops, leaving
            // senseListCtrl empty and the card untouched.
            this.clientComboBoxItem.Items.Clear();
            Binder.BindCombobox(this.clientComboBoxItem.Items, Guid.Empty, Guid.Empty, false, this.considerCompletedTasks);
            if (this.clientComboBoxItem.Items.Count == 0)
            {
                SenseMessageBox.Show("No suitable tasks found!", "Time entry", SenseMessageBoxButtons.OK);
                this.DialogResult = DialogResult.Cancel;
                return;
            }

            // Each level tries to select the card's stored value. SelectedIndex stays -1 when that
            // value is not listed, for example when it is filtered out, and the first entry then
            // replaces it on the card. The next level is built from the card's value after any
            // replacement, so client, project and task stay consistent with one another.
            this.clientComboBoxItem.SelectedValue = this.timeCard.Client;
            if (this.clientComboBoxItem.SelectedIndex == -1)
            {
                this.clientComboBoxItem.SelectedIndex = 0;
                this.timeCard.Client = (Guid)this.clientComboBoxItem.Items[0].Value;
            }

            this.projectComboBoxItem.Items.Clear();
            Binder.BindCombobox(this.projectComboBoxItem.Items, this.timeCard.Client, Guid.Empty, false, this.considerCompletedTasks);
            this.projectComboBoxItem.SelectedValue = this.timeCard.Project;
            if (this.projectComboBoxItem.SelectedIndex == -1)
            {
                this.projectComboBoxItem.SelectedIndex = 0;
                this.timeCard.Project = (Guid)this.projectComboBoxItem.Items[0].Value;
            }

            this.taskComboBoxItem.Items.Clear();
            Binder.BindCombobox(this.taskComboBoxItem.Items, this.timeCard.Client, this.timeCard.Project, false, this.considerCompletedTasks);
            this.taskComboBoxItem.SelectedValue = this.timeCard.Task;
            if (this.taskComboBoxItem.SelectedIndex == -1)
            {
                this.taskComboBoxItem.SelectedIndex = 0;
                this.timeCard.Task = (Guid)this.taskComboBoxItem.Items[0].Value;
            }

            this.taskStartDateTimeItem.DateTime = this.timeCard.StartDateTime;
            this.taskFinalDateTimeItem.DateTime = this.timeCard.FinalDateTime;
            // The stored description is no edit of the user's, so it keeps NewCard as it is.
            this.autoDescription = true;
            // Bind writes the stored description under the same autoDescription guard that the
            // task handler uses.
            this.taskDescriptionItem.Text = this.timeCard.Description;
            this.autoDescription = false;
            this.taskDetailsItem.Text = this.timeCard.Details;

            // Items are added to the list only here, after their values are set, with the divider
            // at the head of the list.
            this.senseListCtrl.AddItem(new SensePanelDividerItem(string.Empty, "Time record data"));
            this.senseListCtrl.AddItem(this.clientComboBoxItem);
            this.senseListCtrl.AddItem(this.projectComboBoxItem);
            this.senseListCtrl.AddItem(this.taskComboBoxItem);
            this.senseListCtrl.AddItem(this.taskStartDateTimeItem);
            this.senseListCtrl.AddItem(this.taskFinalDateTimeItem);
            this.senseListCtrl.AddItem(this.taskDescriptionItem);
            this.senseListCtrl.AddItem(this.taskDetailsItem);
            if (!this.sipInitialized)
            {
                this.sipInitialized = true;
                StedySoft.SenseSDK.SIP.Enable(this.senseListCtrl.Handle);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Only an OK result copies the control values back. However, the combo handlers and
            // Bind have already written Client, Project and Task to the same TimeCard object, and
            // a description edit may have cleared NewCard, so those changes remain even when the
            // form closes with another result.
            if (this.DialogResult == DialogResult.OK)
            {
                this.timeCard.Client = (Guid)this.clientComboBoxItem.SelectedValue;
                this.timeCard.Project = (Guid)this.projectComboBoxItem.SelectedValue;
                this.timeCard.Task = (Guid)this.taskComboBoxItem.SelectedValue;
                this.timeCard.StartDateTime = this.taskStartDateTimeItem.DateTime;
                this.timeCard.FinalDateTime = this.taskFinalDateTimeItem.DateTime;
                this.timeCard.Description = this.taskDescriptionItem.Text;
                this.timeCard.Details = this.taskDetailsItem.Text;
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"><c>true</c> if managed resources should be disposed; otherwise, <c>false</c>.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets a fixed 480 by 696 client area with scrolling and no automatic scaling. The panel
        /// items are created in the constructor and added in Bind, not here.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // TimeRecordEditForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(480, 696);
            this.Name = "TimeRecordEditForm";
            this.Text = "TimeTracker";
            this.ResumeLayout(false);
        }
    }
}
