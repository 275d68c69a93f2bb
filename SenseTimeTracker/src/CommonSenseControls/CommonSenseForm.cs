/*
 * Base dialog for the app's Sense-style forms: a header docked at the top, a
 * CommonSenseListControl filling the rest, and a menu whose two items set DialogResult to OK or
 * Cancel. Derived forms call this constructor first, then set senseHeaderCtrl.Text and add items
 * to senseListCtrl. The form also tracks the soft input panel. When the panel opens and the
 * focused text box would fall below the visible desktop, the list scrolls up by the overlap. When
 * the panel closes, the list scrolls back by the amount stored in sipOffset.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using StedySoft.SenseSDK;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;
using static StedySoft.SenseSDK.SenseListControl;
using Microsoft.WindowsCE.Forms;

namespace SenseTimeTracker.CommonSenseControls
{
	public class CommonSenseForm : Form
	{
		private System.ComponentModel.IContainer components;

		private InputPanel inputPanel;
		private MenuItem menuItemReady;
		private MenuItem menuItemCancel;
		
		protected MainMenu mainMenu;
		protected SenseHeaderControl senseHeaderCtrl;
		protected CommonSenseListControl senseListCtrl;
		
		/// <summary>
		/// Pixels the list was scrolled up when the input panel opened; zero when no scroll is
		/// pending.
		/// </summary>
		private int sipOffset;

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

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mainMenu = new MainMenu();
            this.menuItemReady = new MenuItem();
            this.menuItemCancel = new MenuItem();
            this.inputPanel = new InputPanel(this.components);
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.menuItemReady);
            this.mainMenu.MenuItems.Add(this.menuItemCancel);
            //
            // menuItemReady
            //
            this.menuItemReady.Text = "Ready";
            this.menuItemReady.Click += new System.EventHandler(MenuItemReady_Click);
            //
            // menuItemCancel
            //
            this.menuItemCancel.Text = "Cancel";
			this.menuItemCancel.Click += new System.EventHandler(MenuItemCancel_Click);
            //
            // Form
            //
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new Size(240, 268);
            this.Menu = mainMenu;
            this.Name = "CommonSenseForm";
            this.Text = "TimeTracker";
            this.ResumeLayout(false);
        }

		#endregion
		
		public CommonSenseForm()
		{
			InitializeComponent();
			
			// Replaces the literal menu texts set in InitializeComponent with localized resource
			// strings.
			menuItemReady.Text = Properties.Resources.MenuItemReady;
			menuItemCancel.Text = Properties.Resources.MenuItemCancel;
			
			senseHeaderCtrl = new SenseHeaderControl();							
			senseHeaderCtrl.Dock = DockStyle.Top;
			senseHeaderCtrl.Location = new System.Drawing.Point(0, 0);
			senseHeaderCtrl.Name = "timeTrackerHeaderCtrl";
			senseHeaderCtrl.Size = new System.Drawing.Size(240, 25);
			senseHeaderCtrl.TabIndex = 0;
			senseHeaderCtrl.Text = string.Empty;
			
			senseListCtrl = new CommonSenseListControl();
			senseListCtrl.Dock = DockStyle.Fill;
			senseListCtrl.FocusedItem = null;
			senseListCtrl.IsSecondaryScrollType = false;
			senseListCtrl.Location = new System.Drawing.Point(0, 25);
			senseListCtrl.Name = "senseListCtrl";
			senseListCtrl.ShowScrollIndicator = true;
			senseListCtrl.Size = new System.Drawing.Size(240, 243);
			senseListCtrl.TabIndex = 1;
			senseListCtrl.TopIndex = 0;
			senseListCtrl.Velocity = 0.55f;
			
			// The Fill control is added before the Top control, so the header is docked first and
			// the list takes only the remaining space.
			Controls.Add(senseListCtrl);
			Controls.Add(senseHeaderCtrl);
						
			Text = "TimeTracker";
			inputPanel.EnabledChanged += new System.EventHandler(inputPanelEnabledChanged);
		}
		
		private void inputPanelEnabledChanged(object sender, System.EventArgs e)
		{
            if (inputPanel.Enabled)
            {
                if (senseListCtrl.FocusedItem != null)
                {
                    Rectangle r = senseListCtrl.FocusedItem.ClientRectangle;
                    // ClientRectangle is relative to the list, so it is shifted by the list's top
                    // to compare with the visible desktop height. Example: item bottom 200 plus
                    // list top 25 gives 225; with a visible height of 180, sipOffset becomes 45
                    // and the list scrolls by -45.
                    r.Offset(0, senseListCtrl.Bounds.Top);

                    if (senseListCtrl.FocusedItem is SensePanelTextboxItem
                        && r.Bottom > inputPanel.VisibleDesktop.Height)
                    {
                        sipOffset = Math.Abs(inputPanel.VisibleDesktop.Height - r.Bottom);
                        senseListCtrl.ScrollList(-sipOffset);
                        senseListCtrl.Invalidate();
                    }
                }
            }
            else
            {
                // Scrolls back only if the opening scrolled the list.
                if (sipOffset != 0)
                {
                    senseListCtrl.ScrollList(sipOffset);
                    senseListCtrl.Invalidate();
                }

                // Reset so a later panel close does not scroll the list again.
                sipOffset = 0;
            }
		}
		
		private void MenuItemReady_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}
		
		private void MenuItemCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}	
	}
}
