/*
 * Edits the name of one Category in a modal form. The constructor builds a header, a description
 * divider and a single length-limited name textbox. OnLoad copies the assigned Category's name
 * into the textbox, and OnClosing writes the text back when the dialog ends with OK. An empty name
 * on OK brings up a Retry/Cancel message box that either keeps the form open or turns the result
 * into Cancel. The caller must set Category before the form is shown, because OnLoad reads its
 * Name.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using StedySoft.SenseSDK;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;
using SenseTimeTracker.Properties;
using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.Misc;
using System.Drawing;
using SenseTimeTracker.CommonSenseControls;

namespace SenseTimeTracker.Categories
{
    public class CategoryEditForm : CommonSenseForm
    {
        #region Data

        private Category category;
        private SensePanelTextboxItem categoryNameItem;
        private System.ComponentModel.IContainer components;

        #endregion

        #region Construction
        public CategoryEditForm()
            : base()
        {
            InitializeComponent();

            // Set the form header
            this.senseHeaderCtrl.Text = Resources.CategoryEditHeader;

            // Add the divider element for description
            this.senseListCtrl.AddItem(new SensePanelDividerItem(string.Empty, Resources.CategoryDataDescription));

            // Add the textbox item control
            categoryNameItem = new SensePanelTextboxItem();
            categoryNameItem.LabelText = string.Format("{0}:", Resources.NameLabel);
            categoryNameItem.Text = string.Empty;
            // Limits input at the textbox to the length the database layer allows for a category
            // name.
            categoryNameItem.MaxLength = DatabaseManager.MaxCategoryNameLength;
            categoryNameItem.ShowSeparator = true;

            this.senseListCtrl.AddItem(categoryNameItem);

            // Enable SIP handling
            StedySoft.SenseSDK.SIP.Enable(this.senseListCtrl.Handle);
        }
        #endregion

        #region Properties
        public Category Category
        {
            get { return category; }
            set { category = value; }
        }
        #endregion

        #region Overridden methods
        protected override void OnLoad(EventArgs e)
        {
            // Call base implementation
            base.OnLoad(e);

            // Set data to form controls
            categoryNameItem.Text = category.Name;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Only an OK result is validated and saved; any other result goes straight to the base
            // implementation and leaves the Category untouched.
            if (DialogResult == System.Windows.Forms.DialogResult.OK)
            {
                // Get data from form controls
                this.category.Name = categoryNameItem.Text;

                // Verify the category name
                if (String.IsNullOrEmpty(this.category.Name))
                {
                    if (SenseMessageBox.Show("Category name must not be empty", "Invalid value", SenseMessageBoxButtons.RetryCancel) == System.Windows.Forms.DialogResult.Retry)
                    {
                        // Cancelling the close keeps the form open so the user can correct the
                        // name; the return skips base.OnClosing.
                        e.Cancel = true;

                        return;
                    }
                    else
                    {
                        // Changing the result to Cancel lets the form close and tells the caller
                        // not to save the entry.
                        DialogResult = DialogResult.Cancel;

                        return;
                    }
                }
            }

            base.OnClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Event handling methods
        private void MenuItemCancel_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a modal form closes it, which runs OnClosing with this
            // result.
            DialogResult = DialogResult.Cancel;
        }

        private void MenuItemOk_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }
        #endregion

        #region Designer generated code
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Name = "CategoryEditForm";
            this.Text = "CategoryEditForm";
            this.ResumeLayout(false);
        }
        #endregion

    }
}
