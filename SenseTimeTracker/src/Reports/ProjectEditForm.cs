/*
 * Edits a project's client, name, type and number through a list of panel items. The constructor
 * builds the items, OnLoad copies the held Project's fields into them, and OnClosing copies them
 * back and validates them when the dialog ends with OK. A caller sets Project before showing the
 * form and reads the same instance afterwards. Invalid input either keeps the form open or turns
 * the result into Cancel.
 */
using System;
using System.Windows.Forms;
using SenseTimeTracker.Misc;
using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.Properties;
using StedySoft.SenseSDK;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;

namespace SenseTimeTracker.Reports
{
    /// <summary>
    /// EditForm to edit Projects.
    /// </summary>
    public partial class ProjectEditForm : CommonSenseControls.CommonSenseForm
    {
        #region Member Variables
        /// <summary>
        /// Its selected value is cast to a Guid in OnClosing, so every entry the binder adds must
        /// carry a Guid value.
        /// </summary>
        private SensePanelComboItem clientFilterComboBox;
        private SensePanelTextboxItem projectNameItem;
        private SensePanelTextboxItem projectTypeItem;
        private SensePanelTextboxItem projectNumberItem;
        #endregion
        
        #region constructor
        /// <summary>
        /// Project EditForm constructor.
        /// </summary>
        public ProjectEditForm()
        {
            InitializeComponent();
            
            senseHeaderCtrl.Text = Resources.ProjectEditHeader;
            senseListCtrl.AddItem(new SensePanelDividerItem(string.Empty, "Project data"));
            
            //Client
            this.clientFilterComboBox = new SensePanelComboItem();
            this.clientFilterComboBox.LabelText = string.Format("{0}:", Resources.ClientLabel);
            // Fills the combo with client entries; OnLoad later selects the project's client among
            // them by value.
            SenseTimeTracker.Misc.Binder.BindCombobox(clientFilterComboBox.Items, Guid.Empty, Guid.Empty, true, false);
            senseListCtrl.AddItem(this.clientFilterComboBox);
            //project name
            projectNameItem = new SensePanelTextboxItem();
            projectNameItem.LabelText = string.Format("{0}:", Resources.NameLabel);
            projectNameItem.Text = string.Empty;
            // Each text box takes its length limit from DatabaseManager, which keeps typed input
            // within the limit defined there for that field.
            projectNameItem.MaxLength = DatabaseManager.MaxProjectNameLength;
            projectNameItem.ShowSeparator = true;
            senseListCtrl.AddItem(projectNameItem);
            //project type
            projectTypeItem = new SensePanelTextboxItem();
            projectTypeItem.LabelText = string.Format("{0}:", Resources.TypeLabel);
            projectTypeItem.Text = string.Empty;
            projectTypeItem.MaxLength = DatabaseManager.MaxProjectTypeLength;
            projectTypeItem.ShowSeparator = true;
            senseListCtrl.AddItem(projectTypeItem);
            //project number
            projectNumberItem = new SensePanelTextboxItem();
            projectNumberItem.LabelText = string.Format("{0}:", Resources.NumberLabel);
            projectNumberItem.Text = string.Empty;
            projectNumberItem.MaxLength = DatabaseManager.MaxProjectNumberLength;
            projectNumberItem.ShowSeparator = true;
            senseListCtrl.AddItem(projectNumberItem);
            
            SIP.Enable(senseListCtrl.Handle);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Defaults to a new Project, so the form also works when the caller assigns none; OnLoad
        /// and OnClosing both work on whichever instance is held here.
        /// </summary>
        private Project project = new Project();

        public Project Project
        {
            get { return project; }
            set { project = value; }
        }
        #endregion

        #region Member Functions

        protected override void OnLoad(EventArgs e)
        {
            // Copying happens here rather than in the constructor because the caller assigns
            // Project after construction.
            this.clientFilterComboBox.SelectedValue = this.project.ClientId;
            this.projectNameItem.Text = this.project.Name;
            this.projectTypeItem.Text = this.project.Type;
            this.projectNumberItem.Text = this.project.Number;
            
            base.OnLoad(e);
        }
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Only an OK result copies and validates; any other result closes without touching the
            // project.
            if (DialogResult == DialogResult.OK)
            {
                // The fields are written into the project before validation, so the caller's
                // instance holds the edited values even when validation turns the result into
                // Cancel.
                project.ClientId = (Guid)this.clientFilterComboBox.SelectedValue;
                project.Name = this.projectNameItem.Text;
                project.Type = this.projectTypeItem.Text;
                project.Number = this.projectNumberItem.Text;
                // A project whose client is the all-clients entry is rejected.
                if (this.project.ClientId == DatabaseManager.AllClientsId)
                {
                    if (MessageBox.Show(Resources.DialogInvalidSelectedClient, Resources.DialogHeaderInvalidInput, MessageBoxButtons.RetryCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Retry)
                    {
                        // Cancelling the close keeps the form open so the user can pick another
                        // client.
                        e.Cancel = true;
                        return;
                    }
                    else
                    {
                        // Setting the result to Cancel and returning lets the form close while
                        // skipping base.OnClosing.
                        DialogResult = DialogResult.Cancel;
                        return;
                    }
                }
                // Only the name must be non-empty; the type and number may be left blank.
                if (string.IsNullOrEmpty(project.Name))
                {
                    if (SenseMessageBox.Show(Resources.DialogInvlidEmptyName, Resources.DialogHeaderInvalidInput, SenseMessageBoxButtons.RetryCancel) == DialogResult.Retry)
                    {
                        e.Cancel = true;
                        return;
                    }
                    else
                    {
                        DialogResult = DialogResult.Cancel;
                        return;
                    }
                }
            }
            // Reached when the result is not OK or when both checks pass.
            base.OnClosing(e);
        }
        #endregion
    }
}
