/*
 * Asks for the password of the user named in UserName, which the caller sets before showing the
 * form and OnLoad displays. Closing with OK is blocked while the password box is empty. Otherwise
 * the form reads the Persons rows with that name and compares each stored personPassword to
 * Password.Encrypt of the typed text. A match lets the form close; no match shows a wrong-password
 * message and keeps it open. Any non-OK result closes without checking.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using SenseTimeTracker.Misc;

using Microsoft.WindowsCE.Forms;
using StedySoft.SenseSDK;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;
using static StedySoft.SenseSDK.SenseListControl;

using System.Data.SqlServerCe;

namespace SenseTimeTracker.Users
{
	/// <summary>
	/// Summary description for PasswordForm.
	/// </summary>
	public class PasswordForm : SenseTimeTracker.CommonSenseControls.CommonSenseForm
	{
		private string userName;
		
		SensePanelItem userNameItem;
		SensePanelTextboxItem userPasswordItem;

        private System.ComponentModel.IContainer components = null;

		public PasswordForm()
		{
			InitializeComponent();
			
			/* Header */
			senseHeaderCtrl.Text = SenseTimeTracker.Properties.Resources.PasswordHeader;

			/* Description */
			senseListCtrl.AddItem(new SensePanelDividerItem(string.Empty, SenseTimeTracker.Properties.Resources.PasswordExplanation));

			/* User name item */		
			userNameItem = new SensePanelItem();	    
			userNameItem.Name = string.Format(@"{0}:", SenseTimeTracker.Properties.Resources.NameLabel);
			userNameItem.ShowSeparator = true;  
			senseListCtrl.AddItem(userNameItem);
			
            /* Password item */
			userPasswordItem = new SensePanelTextboxItem();
			userPasswordItem.LabelText = string.Format(@"{0}:", SenseTimeTracker.Properties.Resources.PasswordLabel);
			userPasswordItem.Text = string.Empty;
			// Masks typed characters with asterisks.
			userPasswordItem.PasswordChar = '*';
			userPasswordItem.MaxLength = DatabaseManager.MaxUserPasswordLength;	
			userPasswordItem.ShowSeparator = true;	
			senseListCtrl.AddItem(userPasswordItem);
			
			SIP.Enable(senseListCtrl.Handle);

		}
		
		public string UserName
		{
			get { return userName; }
			set { userName = value; }
		}
		
		protected override void OnLoad(EventArgs e)
		{
			userNameItem.PrimaryText = this.userName;
			
			base.OnLoad(e);
		}
		
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
            // Cancel and other results skip the password check entirely.
            if (DialogResult != DialogResult.OK)
                return;

            if (userPasswordItem.Text == string.Empty)
			{
                SenseMessageBox.Show(SenseTimeTracker.Properties.Resources.DialogMessageHaveToEnterPassword, SenseTimeTracker.Properties.Resources.DialogHeaderPassword, StedySoft.SenseSDK.SenseMessageBoxButtons.OK);
				
				// Cancelling the close keeps the form open for the user to type a password.
				e.Cancel = true;
				return;
			}						

            // Check to see if the password is correct

            using (SqlCeCommand command = new SqlCeCommand(@"SELECT personId, personPassword FROM Persons WHERE personName = @personName", SenseTimeTracker.Misc.DatabaseManager.DbConnection))
            {
                // The name is passed as a parameter rather than joined into the SQL text.
                command.Parameters.Add(@"@personName", this.UserName);

                // Opens the shared connection; it is closed on both the match and no-match paths
                // below.
                SenseTimeTracker.Misc.DatabaseManager.DbConnection.Open();

                SqlCeDataReader reader = command.ExecuteReader();

                // Several persons may share a name; a match against any of their rows is accepted.
                while (reader.Read())
                {
                    // The typed text is encrypted before comparing, so the column is expected to
                    // hold Password.Encrypt output.
                    if (reader[@"personPassword"].ToString() == Password.Encrypt(userPasswordItem.Text))
                    {
                        // Closes the connection before returning, which lets the OK close proceed.
                        SenseTimeTracker.Misc.DatabaseManager.DbConnection.Close();

                        return;
                    }
                }

                SenseTimeTracker.Misc.DatabaseManager.DbConnection.Close();

                SenseMessageBox.Show(SenseTimeTracker.Properties.Resources.DialogMessageWrongPassword, SenseTimeTracker.Properties.Resources.DialogHeaderPassword, StedySoft.SenseSDK.SenseMessageBoxButtons.OK);
				
                // No row matched, so the close is cancelled and the user can try again.
                e.Cancel = true;

                base.OnClosing(e);
            }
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
            this.Name = "PasswordForm";
            this.Text = "TimeTracker";

            this.ResumeLayout(false);
        }

        #endregion
	}
}
