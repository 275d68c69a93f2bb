/*
 * Edits one BusinessLayer.Task through a list of panel items. The constructor creates each item
 * once, OnLoad copies the task's values into them and lays them out, and OnClosing writes them
 * back and checks them when the dialog ends with OK. The Task property must be set before the form
 * loads, because OnLoad reads it without a null check. Changing the client rebinds the project
 * combo and rebuilds the list. A failed check on closing either keeps the form open for another
 * try or turns the result into Cancel.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SenseTimeTracker.CommonSenseControls;
using SenseTimeTracker.Misc;
using SenseTimeTracker.Properties;
using StedySoft.SenseSDK;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;

namespace SenseTimeTracker.Tasks
{
    public class TaskEditForm : CommonSenseForm
    {
        private IContainer components = null;

        /// <summary>
        /// Set by the caller through the Task property; the form edits this object in place.
        /// </summary>
        private BusinessLayer.Task task = null;

        private SensePanelComboItem clientFilterComboBox;
        private SensePanelComboItem projectFilterComboBox;
        private SensePanelTextboxItem taskNameItem;
        private SensePanelTextboxItem taskNumberItem;
        private SensePanelTextboxItem taskTypeItem;
        private SensePanelTextboxItem taskLocationItem;
        private SensePanelCheckboxItem taskCompletedItem;
        private SensePanelCheckboxItem lockCompletedItem;
        private SensePanelNumericItem taskEstimateItem;
        private SensePanelTextboxItem taskDescriptionItem;
        private SensePanelTextboxItem taskDefaultDescriptionItem;
        private SensePanelCheckboxItem taskExportTerpLocationItem;

        private SensePanelComboItem taskCategoryItem;
        private SensePanelButtonItem taskColorItem;

        /// <summary>
        /// Guards SIP.Enable so it runs once per form, even though SetupListItems runs on load and
        /// again on every client change.
        /// </summary>
        private bool sipInitialized = false;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // TaskEditForm
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(480, 696);
            this.Name = "TaskEditForm";
            this.Text = "TimeTracker";
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Creates and configures every item but adds none of them to the list; SetupListItems does
        /// that later, after OnLoad has filled in the values.
        /// </summary>
        public TaskEditForm()
        {
            InitializeComponent();

            senseHeaderCtrl.Text = Resources.TaskEditHeader;

            clientFilterComboBox = new SensePanelComboItem();
            clientFilterComboBox.LabelText = string.Format("{0}:", Resources.ClientLabel);
            clientFilterComboBox.ShowSeparator = true;
            // Only the client combo has a change handler, because the project list is bound per
            // client.
            clientFilterComboBox.OnSelectedValueChanged += clientFilterComboBox_OnSelectedValueChanged;

            projectFilterComboBox = new SensePanelComboItem();
            projectFilterComboBox.LabelText = string.Format("{0}:", Resources.ProjectLabel);
            projectFilterComboBox.ShowSeparator = true;

            taskNameItem = new SensePanelTextboxItem();
            taskNameItem.LabelText = string.Format("{0}:", Resources.NameLabel);
            // Each text box caps its input at the matching DatabaseManager length constant.
            taskNameItem.MaxLength = DatabaseManager.MaxTaskNameLength;
            taskNameItem.ShowSeparator = true;

            taskNumberItem = new SensePanelTextboxItem();
            taskNumberItem.LabelText = string.Format("{0}:", Resources.NumberLabel);
            taskNumberItem.MaxLength = DatabaseManager.MaxTaskNumberLength;
            taskNumberItem.ShowSeparator = true;

            taskTypeItem = new SensePanelTextboxItem();
            taskTypeItem.LabelText = string.Format("{0}:", Resources.TypeLabel);
            taskTypeItem.MaxLength = DatabaseManager.MaxTaskTypeLength;
            taskTypeItem.ShowSeparator = true;            

            taskCategoryItem = new SensePanelComboItem();
            taskCategoryItem.LabelText = string.Format("{0}:", Resources.CategoryLabel);
            taskCategoryItem.ShowSeparator = true;

            // Add categories
            foreach (var category in BusinessLayer.Category.Categories)
            {
                // The combo is filled once, here, with every category including the reserved
                // unknown one, whose display text comes from Category.Name; each entry stores the
                // category Id as its value.
                taskCategoryItem.Items.Add(new SensePanelComboItem.Item(category.Name, category.Id));
            }

            taskColorItem = new SensePanelButtonItem();
            taskColorItem.Text = Resources.ColorLabel;
            taskColorItem.ShowSeparator = true;        

            taskLocationItem = new SensePanelTextboxItem();
            taskLocationItem.LabelText = string.Format("{0}:", Resources.LocationLabel);
            taskLocationItem.MaxLength = DatabaseManager.MaxTaskLocationLength;
            taskLocationItem.ShowSeparator = true;            

            taskCompletedItem = new SensePanelCheckboxItem();
            taskCompletedItem.PrimaryText = string.Format("{0}:", Resources.CompletedLabel);
            taskCompletedItem.ShowSeparator = true;

            lockCompletedItem = new SensePanelCheckboxItem();
            lockCompletedItem.PrimaryText = string.Format("{0}:", Resources.LockCompletedLabel);
            lockCompletedItem.ShowSeparator = true;

            taskEstimateItem = new SensePanelNumericItem();
            taskEstimateItem.PrimaryText = string.Format("{0}:", Resources.EstimationLabel);
            // The estimate is a whole number from 0 to 1000, and clicking the item opens a numeric
            // dialog to change it.
            taskEstimateItem.Value = 0;
            taskEstimateItem.Minimum = 0;
            taskEstimateItem.Maximum = 1000;
            taskEstimateItem.ButtonAnimation = true;
            taskEstimateItem.OnClick += OnTaskEstimationClick;
            taskEstimateItem.ShowSeparator = true;


            taskDefaultDescriptionItem = new SensePanelTextboxItem();
            taskDefaultDescriptionItem.LabelText = string.Format("{0}:", Resources.DefaultDescriptionLabel);
            taskDefaultDescriptionItem.Text = string.Empty;
            taskDefaultDescriptionItem.MaxLength = DatabaseManager.MaxTaskDefaultDescriptionLength;
            taskDefaultDescriptionItem.ShowSeparator = true;

            taskDescriptionItem = new SensePanelTextboxItem();
            taskDescriptionItem.LabelText = string.Format("{0}:", Resources.DescriptionLabel);
            taskDescriptionItem.Multiline = true;
            taskDescriptionItem.Height = 200;
            taskDescriptionItem.MaxLength = DatabaseManager.MaxTaskDescriptionLength;
            taskDescriptionItem.Text = string.Empty;
            taskDescriptionItem.ShowSeparator = true;

            taskExportTerpLocationItem = new SensePanelCheckboxItem();
            taskExportTerpLocationItem.PrimaryText = string.Format("{0}:", Resources.TerpLocationLabel);
            taskExportTerpLocationItem.Status = ItemStatus.Off;
            taskExportTerpLocationItem.ShowSeparator = true;
        }
        
        public BusinessLayer.Task Task
        {
            set
            {
                task = value;
            }
            get
            {
                return task;
            }
        }

        private void SetupListItems()
        {
            // Clears and re-adds every item so the list can be rebuilt after the project items
            // change; the AddItem order below is the order shown on screen.
            senseListCtrl.Clear();

            senseListCtrl.AddItem(new SensePanelDividerItem(string.Empty, Resources.TaskEditExplantion));

            senseListCtrl.AddItem(clientFilterComboBox);
            senseListCtrl.AddItem(projectFilterComboBox);
            senseListCtrl.AddItem(taskNameItem);
            senseListCtrl.AddItem(taskNumberItem);
            senseListCtrl.AddItem(taskTypeItem);

            senseListCtrl.AddItem(taskCategoryItem);

            senseListCtrl.AddItem(taskColorItem);

            senseListCtrl.AddItem(taskLocationItem);
            senseListCtrl.AddItem(taskCompletedItem);
            senseListCtrl.AddItem(lockCompletedItem);

            senseListCtrl.AddItem(taskEstimateItem);
            senseListCtrl.AddItem(taskDefaultDescriptionItem);
            senseListCtrl.AddItem(taskDescriptionItem);

            senseListCtrl.AddItem(taskExportTerpLocationItem);

            if (!sipInitialized)
            {
                sipInitialized = true;
                SIP.Enable(senseListCtrl.Handle);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Binds clients and projects for current task
            Binder.BindCombobox(clientFilterComboBox.Items, Guid.Empty, Guid.Empty, true, false);
            // The client list must be bound before its value is set, otherwise there is no entry
            // to select.
            clientFilterComboBox.SelectedValue = task.Client;

            // Projects are bound for the task's own client rather than the empty id, so the list
            // matches the selected client before task.Project is selected.
            Binder.BindCombobox(projectFilterComboBox.Items, task.Client, Guid.Empty, true, false);
            projectFilterComboBox.SelectedValue = task.Project;
            
            // Binds task names for current task to textbox items
            taskNameItem.Text = task.Name;
            taskNumberItem.Text = task.Number;
            taskTypeItem.Text = task.Type;
            taskLocationItem.Text = task.Location;
            // Boolean fields map to the On and Off checkbox states, and OnClosing maps them back
            // the same way.
            taskCompletedItem.Status = task.Completed ? ItemStatus.On : ItemStatus.Off;
            lockCompletedItem.Status = task.LockCompleted ? ItemStatus.On : ItemStatus.Off;

            // Binds categories for current task
            taskCategoryItem.SelectedValue = task.Category;

            taskEstimateItem.Value = task.EstimatedTime;
            taskDescriptionItem.Text = task.Description;
            taskDefaultDescriptionItem.Text = task.DefaultDescription;
            taskExportTerpLocationItem.Status = task.TerpExportLocation ? ItemStatus.On : ItemStatus.Off;

            // The list is built only after all values are set, so the items show the task's data
            // when they are first added.
            SetupListItems();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Only an OK result copies values back; any other result leaves the task object
            // untouched and simply closes.
            if (DialogResult == DialogResult.OK)
            {
                // The casts need every combo to hold a selection. All fields are written to task
                // before the checks below run, so the task object keeps the edited values even if
                // the result is later turned into Cancel.
                task.Client = (Guid)clientFilterComboBox.SelectedValue;
                task.Project = (Guid)projectFilterComboBox.SelectedValue;
                task.Name = taskNameItem.Text;
                task.Number= taskNumberItem.Text;
                task.Type = taskTypeItem.Text;
                task.Location = taskLocationItem.Text;
                task.Completed = (taskCompletedItem.Status == ItemStatus.On);
                task.LockCompleted = (lockCompletedItem.Status == ItemStatus.On);

                task.Category = (Guid)taskCategoryItem.SelectedValue;

                task.Description = taskDescriptionItem.Text;
                task.DefaultDescription = taskDefaultDescriptionItem.Text;
                task.EstimatedTime = taskEstimateItem.Value;
                task.TerpExportLocation = (taskExportTerpLocationItem.Status == ItemStatus.On);

                // The checks run in order (client, then project, then empty name), and only the
                // first failing one is reported; for example, with the all-clients entry selected
                // and an empty name, only the client message appears.
                if (task.Client == DatabaseManager.AllClientsId)
                {
                    if (MessageBox.Show(Resources.DialogInvalidSelectedClient, Resources.DialogHeaderInvalidInput, MessageBoxButtons.RetryCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Retry)
                    {
                        // Retry cancels the close, keeping the form open with what the user typed
                        // so it can be corrected and confirmed again.
                        e.Cancel = true;
                        return;
                    }
                    else
                    {
                        // Let form close with cancel
                        DialogResult = DialogResult.Cancel;
                        // After this return the form closes with Cancel, so a caller that checks
                        // for OK does not save the task.
                        return;
                    }
                }
                else if (task.Project == DatabaseManager.AllProjectsId)
                {
                    // This check is also reached after a client change, because that selects the
                    // all-projects entry; a concrete project must be chosen before OK can succeed.
                    if (MessageBox.Show(Resources.DialogInvalidSelectedProject, Resources.DialogHeaderInvalidInput, MessageBoxButtons.RetryCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Retry)
                    {
                        e.Cancel = true;
                        return;
                    }
                    else
                    {
                        // Let form close with cancel
                        DialogResult = DialogResult.Cancel;
                        return;
                    }
                }
                else if (string.IsNullOrEmpty(task.Name))
                {
                    // A null or empty name fails this check, while a name made only of spaces
                    // passes.
                    if (SenseMessageBox.Show(Resources.DialogInvlidEmptyName, Resources.DialogHeaderInvalidInput, SenseMessageBoxButtons.RetryCancel) == DialogResult.Retry)
                    {
                        e.Cancel = true;
                        return;
                    }
                    else
                    {
                        // Let form close with cancel
                        DialogResult = DialogResult.Cancel;
                        return;
                    }
                }
            }
            // Reached on the Cancel path and when every check passes with OK.
            base.OnClosing(e);
        }

        private void OnTaskEstimationClick(object Sender)
        {
            // The handler is attached only to taskEstimateItem, so Sender is that item, and its
            // current value seeds the dialog.
            int estimation = (Sender as SensePanelNumericItem).Value;

            // The value is passed by reference and written back only on OK, so cancelling the
            // dialog keeps the old estimate.
            if (SenseNumericBox.Show(Resources.TaskEstimationHeader, ref estimation) == DialogResult.OK)
            {
                (Sender as SensePanelNumericItem).Value = estimation;
            }
        }

        /// <summary>
        /// Value is the newly selected client id, cast to Guid for the project binding.
        /// </summary>
        private void clientFilterComboBox_OnSelectedValueChanged(object Sender, object Value)
        {
            // Client has been changed, update projects to match selected cient
            projectFilterComboBox.Items.Clear();
            Binder.BindCombobox(projectFilterComboBox.Items, (Guid)Value, Guid.Empty, true, false);
            // Selects the all-projects entry instead of a real project, so OnClosing rejects OK
            // until the user picks one; for example, switching the client and pressing OK straight
            // away brings up the invalid-project prompt.
            projectFilterComboBox.SelectedValue = DatabaseManager.AllProjectsId;
            // Rebuilds the list so it shows the refreshed project combo; SIP.Enable is not called
            // again.
            SetupListItems();
        }
    }    
}
