/*
 * Edits a client's name and type in a form that uses the shared CommonSenseForm layout of a header
 * plus a list. The constructor adds a divider and two text boxes whose lengths are capped by
 * DatabaseManager limits. The caller must set Client before the form loads, because OnLoad copies
 * its Name and Type into the boxes. On closing with OK, the box texts are written back onto that
 * same client object before the name is checked. That means the client holds them however the
 * empty-name prompt is answered.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using StedySoft.SenseSDK;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;
using static StedySoft.SenseSDK.SenseListControl;

namespace SenseTimeTracker.Clients
{
	/// <summary>
	/// Summary description for ClientEditForm.
	/// </summary>
	public class ClientEditForm : SenseTimeTracker.CommonSenseControls.CommonSenseForm
	{
		SenseTimeTracker.BusinessLayer.Client client;

		SensePanelTextboxItem clientNameItem;
        SensePanelTextboxItem clientTypeItem;

        private System.ComponentModel.IContainer components = null;

        public ClientEditForm()
		{									
			InitializeComponent();
			
			/* Header */
			senseHeaderCtrl.Text = SenseTimeTracker.Properties.Resources.ClientEditHeader;
			
			/* Divider */	
			senseListCtrl.AddItem(new SensePanelDividerItem(string.Empty, SenseTimeTracker.Properties.Resources.ClientEditHeader));
			
			/* Name */
			clientNameItem = new SensePanelTextboxItem();
			clientNameItem.LabelText = string.Format(@"{0}:", SenseTimeTracker.Properties.Resources.NameLabel);
			clientNameItem.Text = string.Empty;
			clientNameItem.MaxLength = SenseTimeTracker.Misc.DatabaseManager.MaxClientNameLength;
			clientNameItem.ShowSeparator = true;
			senseListCtrl.AddItem(clientNameItem);
			
			/* Type */	
			clientTypeItem = new SensePanelTextboxItem();
			clientTypeItem.LabelText = string.Format(@"{0}:", SenseTimeTracker.Properties.Resources.TypeLabel);
			clientTypeItem.Text = string.Empty;
			clientTypeItem.MaxLength = SenseTimeTracker.Misc.DatabaseManager.MaxClientTypeLength;
			clientTypeItem.ShowSeparator = true;
			senseListCtrl.AddItem(clientTypeItem);
			
			SIP.Enable(senseListCtrl.Handle);
		}
		
		public SenseTimeTracker.BusinessLayer.Client Client
		{
			get { return client; }
			set { client = value; }
		}
		
		protected override void OnLoad(EventArgs e)
		{	
			base.OnLoad(e);				
			
			// OnLoad dereferences client, so showing the form without setting Client first throws
			// a NullReferenceException.
			clientNameItem.Text = client.Name;
			clientTypeItem.Text = client.Type;			
		}
		
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{						
			// Only an OK close copies and validates; any other result closes without touching the
			// client.
			if (this.DialogResult == DialogResult.OK)
			{
				client.Name = clientNameItem.Text;
				client.Type = clientTypeItem.Text;
				
				// An empty name cannot be saved: the user either goes back to editing or abandons
				// the edit.
				if (string.IsNullOrEmpty(client.Name))
				{
                    if (SenseMessageBox.Show(
						SenseTimeTracker.Properties.Resources.DialogInvlidEmptyName, 
						SenseTimeTracker.Properties.Resources.DialogHeaderInvalidInput, 
                        StedySoft.SenseSDK.SenseMessageBoxButtons.RetryCancel) == DialogResult.Retry)
					{
						// Retry cancels the close so the form stays open, and returns before
						// base.OnClosing runs.
						e.Cancel = true;
						return;
					}
					else
					{
						// Switching the result to Cancel lets the form close while telling the
						// caller not to save.
						DialogResult = DialogResult.Cancel;
						return;
					}
				}			
			}
			
			base.OnClosing(e);
		}

        private void MenuItemCancel_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void MenuItemOk_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(480, 696);
            this.Location = new System.Drawing.Point(0, 52);
            this.Name = "ClientEditForm";
            this.Text = "Client";

            this.ResumeLayout(false);
        }

        #endregion
	}
}
