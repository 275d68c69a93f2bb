/*
 * Hosts the application's main window: a header, a list and a bottom slider of nine panel icons,
 * where the slider index picks which SliderPanel fills the list and supplies the right soft-key
 * menu and the list's context menu. Construction first runs CheckValidUser, which may create the
 * first user account and yields the starting slider index, then builds the controls and the
 * panels. While the user drags the slider, a translucent overlay shows the hovered panel's large
 * icon and name. On release, SelectedIndexChanged checks who is leaving the Users panel and may
 * ask for a password, then ActivateSliderPanel rebinds the list and swaps the menus.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using DaldaLix;
using StedySoft.SenseSDK.DrawingCE;
using StedySoft.SenseSDK;
using SenseTimeTracker.Misc;
using SenseTimeTracker.BusinessLayer;

namespace SenseTimeTracker.Main
{
    public class SenseTimeTrackerForm : Form
    {
        private System.ComponentModel.IContainer components;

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
            this.mainMenuTimeTrackerForm = new System.Windows.Forms.MainMenu();
            this.menuItemTimeTracker = new System.Windows.Forms.MenuItem();
            this.menuItemExport = new System.Windows.Forms.MenuItem();
            this.menuItemSeparator = new System.Windows.Forms.MenuItem();
            this.menuItemAbout = new System.Windows.Forms.MenuItem();
            this.menuItemAboutSenseTimeTracker = new System.Windows.Forms.MenuItem();
            this.menuItemAboutSenseSDK = new System.Windows.Forms.MenuItem();
            this.menuItemExitTimeTracker = new System.Windows.Forms.MenuItem();
            this.menuItemMenu = new System.Windows.Forms.MenuItem();
            this.menuItemUpdate = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // mainMenuTimeTrackerForm
            // 
            this.mainMenuTimeTrackerForm.MenuItems.Add(this.menuItemTimeTracker);
            this.mainMenuTimeTrackerForm.MenuItems.Add(this.menuItemMenu);
            // 
            // menuItemTimeTracker
            // 
            this.menuItemTimeTracker.MenuItems.Add(this.menuItemExport);
            this.menuItemTimeTracker.MenuItems.Add(this.menuItemSeparator);
            this.menuItemTimeTracker.MenuItems.Add(this.menuItemAbout);
            this.menuItemTimeTracker.MenuItems.Add(this.menuItemUpdate);
            this.menuItemTimeTracker.MenuItems.Add(this.menuItemExitTimeTracker);
            this.menuItemTimeTracker.Text = "TimeTracker";
            // 
            // menuItemExport
            // 
            this.menuItemExport.Text = "Export";
            this.menuItemExport.Click += new EventHandler(this.menuItemExport_Click);
            // 
            // menuItemSeparator
            // 
            this.menuItemSeparator.Text = "-";
            // 
            // menuItemAbout
            // 
            this.menuItemAbout.MenuItems.Add(this.menuItemAboutSenseTimeTracker);
            this.menuItemAbout.MenuItems.Add(this.menuItemAboutSenseSDK);
            this.menuItemAbout.Text = "About";
            // 
            // menuItemAboutSenseTimeTracker
            // 
            this.menuItemAboutSenseTimeTracker.Text = "SenseTimeTracker";
            this.menuItemAboutSenseTimeTracker.Click += new EventHandler(this.menuItemAboutSenseTimeTracker_Click);
            // 
            // menuItemAboutSenseSDK
            // 
            this.menuItemAboutSenseSDK.Text = "SenseSDK";
            this.menuItemAboutSenseSDK.Click += new EventHandler(this.menuItemAboutSenseSDK_Click);
            // 
            // menuItemExitTimeTracker
            // 
            this.menuItemExitTimeTracker.Text = "Exit";
            this.menuItemExitTimeTracker.Click += new EventHandler(this.menuItemExitTimeTracker_Click);
            // 
            // menuItemMenu
            // 
            this.menuItemMenu.Text = "Menu";
            this.menuItemMenu.Popup += new EventHandler(this.menuItemMenu_Popup);
            // 
            // menuItemUpdate
            // 
            this.menuItemUpdate.Text = "Update";
            this.menuItemUpdate.Click += new System.EventHandler(this.menuItemUpdate_Click);
            // 
            // SenseTimeTrackerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Menu = this.mainMenuTimeTrackerForm;
            this.Name = "SenseTimeTrackerForm";
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.MainMenu mainMenuTimeTrackerForm;
        private System.Windows.Forms.MenuItem menuItemTimeTracker;
        private System.Windows.Forms.MenuItem menuItemExitTimeTracker;
        private System.Windows.Forms.MenuItem menuItemMenu;
        private System.Windows.Forms.MenuItem menuItemExport;
        private System.Windows.Forms.MenuItem menuItemAbout;
        private System.Windows.Forms.MenuItem menuItemAboutSenseSDK;
        private System.Windows.Forms.MenuItem menuItemSeparator;
        private System.Windows.Forms.MenuItem menuItemAboutSenseTimeTracker;
        private System.Windows.Forms.MenuItem menuItemUpdate;
        #region Sliding helper functions
        /// <summary>
        /// Index of the icon under the finger while sliding; the sliding handlers write it and
        /// transparentPanel_Paint reads it, clamping it to the last panel.
        /// </summary>
        private int hoverIndex;
        /// <summary>
        /// Slider index of the panel shown before the current change; it first holds
        /// CheckValidUser's result (0, 6 or -1) and is compared with 6, the Users panel, to detect
        /// leaving that panel.
        /// </summary>
        private int lastSelectedIndex;
        #endregion
        private SenseSlider senseSlider;
        private TransparentPanel transparentPanel;
        private SenseHeaderControl senseHeaderControl;
        private SenseListControl senseListControl;

        /// <summary>
        /// Panels in slider order: the icon added for entry i sits at slider index i, so every
        /// handler indexes this list with senseSlider.SelectedIndex (0 time cards, 6 users, 8
        /// options).
        /// </summary>
        List<SliderPanel> sliderPanels;

        /// <summary>
        /// Initialized the form, shows the splash screen
        /// </summary>
        public SenseTimeTrackerForm()
        {
            // Runs before InitializeComponent, so its dialogs appear before the form's own
            // controls exist; -1 means the user declined to create an account.
            lastSelectedIndex = CheckValidUser();
            if (lastSelectedIndex == -1)
            {
                // Exit asks the message loop to end; the constructor still runs to its end.
                System.Windows.Forms.Application.Exit();
            }
            InitializeComponent();

            #region Localization
            // The designer texts are replaced by resource strings; menuItemAboutSenseTimeTracker
            // and menuItemSeparator keep their designer text.
            menuItemTimeTracker.Text = Properties.Resources.MenuItemTimeTracker;
            menuItemMenu.Text = Properties.Resources.MenuItemMenu;
            menuItemExitTimeTracker.Text = Properties.Resources.MenuItemExitTimeTracker;
            menuItemExport.Text = Properties.Resources.MenuItemExport;
            menuItemAbout.Text = Properties.Resources.MenuItemAbout;
            menuItemUpdate.Text = Properties.Resources.MenuItemUpdate;
            menuItemAboutSenseSDK.Text = Properties.Resources.MenuItemAboutSenseSDK;
            #endregion

            #region Controls initialization
            senseSlider = new SenseSlider();
            senseSlider.Dock = System.Windows.Forms.DockStyle.Bottom;
            senseSlider.Size = new Size(480, 84);
            senseSlider.IconSize = new Size(56, 56);
            senseSlider.OnSliding += new SenseSlider.OnSliding_EventHandler(senseSlider_OnSliding);
            senseSlider.SelectedIndexChanged += new SenseSlider.SelectedIndexChanged_EventHandler(senseSlider_SelectedIndexChanged);
            senseSlider.StoppedSliding += new SenseSlider.StoppedSliding_EventHandler(senseSlider_StoppedSliding);
            senseSlider.StartedSliding += new SenseSlider.StartedSliding_EventHandler(senseSlider_StartedSliding);

            transparentPanel = new TransparentPanel();
            transparentPanel.Alpha = 160;
            transparentPanel.BackColor = Color.Black;
            transparentPanel.Visible = false;
            transparentPanel.Paint += new PaintEventHandler(transparentPanel_Paint);

            senseHeaderControl = new SenseHeaderControl();
            senseHeaderControl.Dock = DockStyle.Top;

            senseListControl = new SenseListControl();
            senseListControl.Dock = DockStyle.Fill;
            senseListControl.ContextMenu = new ContextMenu();
            #endregion

            #region Controls
            this.SuspendLayout();
            // Docked controls are laid out from the end of the collection, so the header takes the
            // top, the slider the bottom and the list fills the rest; the overlay is undocked and
            // placed by hand below.
            this.Controls.Add(transparentPanel);
            this.Controls.Add(senseListControl);
            this.Controls.Add(senseSlider);
            this.Controls.Add(senseHeaderControl);
            this.ResumeLayout(false);
            #endregion

            // Expanding and collapsing list items is routed to whichever panel is selected at that
            // moment.
            senseListControl.OnShowItemChildren += new SenseListControl.ShowItemChildrenHandler(senseListControl_OnShowItemChildren);
            senseListControl.OnHideItemChildren += new SenseListControl.HideItemChildrenHandler(senseListCtrl_OnHideItemChildren);


            #region Define Panels
            sliderPanels = new List<SliderPanel>();
            sliderPanels.Add(new TimeCards.TimeCardsSliderPanel(this));
            sliderPanels.Add(new Tasks.TasksSliderPanel(this));
            sliderPanels.Add(new Projects.ProjectsSliderPanel(this));
            sliderPanels.Add(new Clients.ClientsSliderPanel(this));
            sliderPanels.Add(new Categories.CategoriesSliderPanel(this));
            sliderPanels.Add(new Reports.ReportsSliderPanel(this));
            sliderPanels.Add(new Users.UsersSliderPanel(this));
            sliderPanels.Add(new Holidays.HolidaysSliderPanel(this));
            sliderPanels.Add(new Option.OptionSliderPanel(this));

            // Each small icon becomes a slider icon in list order, which keeps list index and
            // slider index equal.
            foreach (SliderPanel sliderPanel in sliderPanels)
            {
                senseSlider.AddIcon(sliderPanel.SmallIcon);
            }

            // Starts on the index from CheckValidUser: 0 when a user is set, 6 when accounts exist
            // but none is chosen.
            senseSlider.SelectedIndex = lastSelectedIndex;
            #endregion

            #region Dialog setup
            // The overlay covers the form above the slider, so the slider stays visible while the
            // user drags.
            transparentPanel.Width = this.Width;
            transparentPanel.Height = this.Height - senseSlider.Height;
            transparentPanel.Left = 0;
            transparentPanel.Top = 0;
            #endregion			
        }

        void senseListControl_OnShowItemChildren(SenseListControl.ISenseListItem Sender)
        {
            sliderPanels[senseSlider.SelectedIndex].senseListCtrl_OnShowItemChildren(Sender);
        }
        void senseListCtrl_OnHideItemChildren(SenseListControl.ISenseListItem Sender)
        {
            sliderPanels[senseSlider.SelectedIndex].senseListCtrl_OnHideItemChildren(Sender);
        }

        #region Resizing
        protected override void OnResize(EventArgs e)
        {
        }
        #endregion

        #region Slider handling
        private void senseSlider_OnSliding(object sender, SenseSlider.OnSlidingEventArgs e)
        {
            // Records the hovered icon and repaints the overlay at once, so its large icon and
            // name follow the finger.
            hoverIndex = e.HoveredIndex;
            transparentPanel.Refresh();
            transparentPanel.Invalidate();
            transparentPanel.Update();
        }

        private void senseSlider_SelectedIndexChanged(object sender, EventArgs e)
        {
            // verify if the user has choosen a user profile to work with
            if (lastSelectedIndex == 6 && senseSlider.SelectedIndex!=6)
            {
                // FocusedItem is cast with as, so uItem is null when nothing is focused or the
                // focused item is not a user entry.
                SenseTimeTracker.Users.UserDisplayItem uItem = senseListControl.FocusedItem as SenseTimeTracker.Users.UserDisplayItem;
                // No stored user and none focused: the message is shown and the slider goes back
                // to the Users panel (6).
                if (Persistance.Instance.UserId == Guid.Empty && uItem == null)
                {
                    StedySoft.SenseSDK.DrawingCE.SenseAPIs.SenseMessageBox.Show(Properties.Resources.DialogMessageSelectUser, Properties.Resources.DialogHeaderUser, SenseMessageBoxButtons.OK);
                    senseSlider.SelectedIndex = 6;
                }
                else if (uItem != null && uItem.UserId!=Persistance.Instance.UserId)
                {
                    // A different user is focused, so switching needs that user's password:
                    // cancelling puts the slider back on Users, OK stores the new user id. When
                    // the focused user is already the stored one, nothing is asked.
                    using (DialogHelper helper = new DialogHelper(this))
                    {
                        SenseTimeTracker.Users.PasswordForm frm = new SenseTimeTracker.Users.PasswordForm();
                        frm.UserName = uItem.UserName;
                        if (frm.ShowDialog() != DialogResult.OK)
                        {
                            senseSlider.SelectedIndex = 6;
                        }
                        else
                        {
                            Persistance.Instance.UserId = uItem.UserId;
                        }
                        frm.Dispose();
                    }

                }

            }
           
            // Runs in every case, including after the slider was pushed back to 6, so the list and
            // menus match the final SelectedIndex, which is then kept for the next change.
            ActivateSliderPanel();
            lastSelectedIndex = senseSlider.SelectedIndex;
        }

        private void senseSlider_StartedSliding(object sender, EventArgs e)
        {
            // Hovering starts at the current selection, so the overlay first shows the panel
            // already chosen.
            hoverIndex = senseSlider.SelectedIndex;

            // The slider background gets the same alpha as the overlay, so it looks covered too;
            // 239,235,239 under black at 160 gives 89,87,89.
            senseSlider.BackColor = MixColors(Color.FromArgb(239, 235, 239), Color.Black, transparentPanel.Alpha);
            transparentPanel.UpdateTransparency();
            transparentPanel.Show();

            senseSlider.Refresh();
            transparentPanel.Refresh();
        }

        private void senseSlider_StoppedSliding(object sender, EventArgs e)
        {
            // Restores the untinted background that sliding replaced.
            senseSlider.BackColor = Color.FromArgb(239, 235, 239);
            transparentPanel.Hide();

            senseSlider.Refresh();
        }

        /// <summary>
        /// Draws the sliding text.
        /// </summary>
        private void transparentPanel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            int transparentPanelWidth = transparentPanel.Width;
            int transparentPanelHeight = transparentPanel.Height;
            int iconWidth = 128;
            int iconHeight = 128;
            // The name is read with hoverIndex kept within the panels, as the icon below is.
            string toDisplay = sliderPanels[Math.Min(hoverIndex, sliderPanels.Count - 1)].Name;
            Size toDisplaySize = e.Graphics.MeasureString(toDisplay, this.Font).ToSize();
            // Height of the icon, a 10 pixel gap and the text, used to centre the whole block;
            // text 14 high gives 152.
            int topOffset = iconHeight + 10 + toDisplaySize.Height;

            int hoverIndexAux = hoverIndex;
            if (hoverIndexAux >= sliderPanels.Count)
            {
                hoverIndexAux = sliderPanels.Count - 1;
            }

            // Draw the large icon of the hovered item
            ImageAttributes imageAttributes = new ImageAttributes();
            // White pixels of the large icon are left undrawn, so only the icon shape shows over
            // the dark overlay.
            imageAttributes.SetColorKey(Color.White, Color.White);
            // Centred across; vertically the block spans the panel's middle plus and minus
            // topOffset/2, so a 184 high panel with topOffset 152 draws the icon from y 16 to 144.
            Rectangle destination = new Rectangle(transparentPanelWidth / 2 - iconWidth / 2,
                                                  transparentPanelHeight / 2 - topOffset / 2,
                                                  iconWidth,
                                                  iconHeight);
            // Only the top-left 128 by 128 source pixels are drawn, at their own size.
            e.Graphics.DrawImage(sliderPanels[hoverIndexAux].LargeIcon,
                                 destination,
                                 0,
                                 0,
                                 iconWidth,
                                 iconHeight,
                                 GraphicsUnit.Pixel,
                                 imageAttributes);

            // Draw the name of the hovered item
            using (Brush brush = new SolidBrush(Color.White))
            {
                // The text sits at the bottom of the block, its top 10 pixels below the icon (y
                // 154 in the example above).
                e.Graphics.DrawString(toDisplay,
                                      this.Font,
                                      brush,
                                      transparentPanelWidth / 2 - toDisplaySize.Width / 2,
                                      transparentPanelHeight / 2 + topOffset / 2 - toDisplaySize.Height);
            }
        }

        /// <summary>
        /// Mix two colors.
        /// </summary>
        /// <param name="ground">Ground color.</param>
        /// <param name="top">Top color.</param>
        /// <param name="alpha">Alfa value(0 - 255).</param>
        /// <returns>Mixed color.</returns>        
        private Color MixColors(Color ground, Color top, int alpha)
        {
            // Alpha 0 keeps the ground colour and 255 gives the top colour.
            float multiplier = alpha / 255.0f;
            return Color.FromArgb(Mix(ground.R, top.R, multiplier), Mix(ground.G, top.G, multiplier), Mix(ground.B, top.B, multiplier));
        }

        /// <summary>
        /// Mixes two color channels.
        /// </summary>
        /// <param name="c1">Ground channel.</param>
        /// <param name="c2">Top channel.</param>
        /// <param name="alpha">Alpha value.</param>
        /// <returns>Mixed channel.</returns>
        private int Mix(int c1, int c2, float alpha)
        {
            // Linear blend truncated toward zero, e.g. 239 over 0 at 0.627 gives 89; only the
            // upper bound is clamped.
            int result = (int)(c1 * (1.0f - alpha) + c2 * alpha);
            return (result <= 255) ? result : 255;
        }
        #endregion

        private int CheckValidUser()
        {
            // Returns the slider index to start on; with a stored user the app keeps that user and
            // opens on panel 0.
            if (Persistance.Instance.UserId == Guid.Empty)
            {
                // No accounts at all: the edit form is shown again and again until it is confirmed
                // or the user answers No to going on.
                if (User.Users.Count == 0)
                {
                    StedySoft.SenseSDK.DrawingCE.SenseAPIs.SenseMessageBox.Show(Properties.Resources.DialogMessageCreateUserAccount, Properties.Resources.DialogHeaderUser, SenseMessageBoxButtons.OK);
                    while (true)
                    {
                        using (DialogHelper helper = new DialogHelper(this))
                        {
                            SenseTimeTracker.Users.UserEditForm frm = new SenseTimeTracker.Users.UserEditForm();
                            frm.User = new User();
                            if (frm.ShowDialog() == DialogResult.OK)
                            {
                                // The new account is saved and becomes the current user before 0
                                // is returned.
                                frm.User.Insert(); 
                                Persistance.Instance.UserId = frm.User.Id;
                                return 0;
                            }
                            else if (StedySoft.SenseSDK.DrawingCE.SenseAPIs.SenseMessageBox.Show(Properties.Resources.DialogMessageProceedCreatingAccount, 
                                                          Properties.Resources.DialogHeaderUser, SenseMessageBoxButtons.YesNo) == DialogResult.No)
                            {
                                return -1;
                            }
                        }
                    }
                }
                else
                {
                    StedySoft.SenseSDK.DrawingCE.SenseAPIs.SenseMessageBox.Show(Properties.Resources.DialogMessageSelectUser, Properties.Resources.DialogHeaderUser, SenseMessageBoxButtons.OK);
                    // Accounts exist but none is chosen, so the app opens on the Users panel;
                    // leaving it is then checked in senseSlider_SelectedIndexChanged.
                    return 6;
                }
            }
            return 0;
        }
        protected override void OnLoad(EventArgs e)
        {
            // Binds the panel at the starting index once the form loads; later changes arrive
            // through senseSlider_SelectedIndexChanged.
            ActivateSliderPanel();
        }
        private void ActivateSliderPanel()
        {
            SliderPanel panel = sliderPanels[senseSlider.SelectedIndex];
            // The header shows the panel name and Bind hands the shared list control to the panel.
            senseHeaderControl.Text = panel.Name;
            panel.Bind(senseListControl);
            // Each panel brings its own menu, so the previous one is removed before the new one is
            // added; a panel with no menu leaves the right soft key empty, and Mono's Remove
            // throws for a menu that is no longer there.
            if (this.Menu.MenuItems.Contains(menuItemMenu))
                this.Menu.MenuItems.Remove(menuItemMenu);
            if (panel.Menu != null)
            {
                // menuItemMenu now refers to the panel's menu, so menuItemMenu_Popup and the next
                // activation work on that menu.
                menuItemMenu = panel.Menu;
                // Popup is subscribed on every activation, so the handler that an earlier
                // activation added to the same menu is taken off first.
                menuItemMenu.Popup -= new EventHandler(menuItemMenu_Popup);
                menuItemMenu.Popup += new EventHandler(menuItemMenu_Popup);
                this.Menu.MenuItems.Add(menuItemMenu);
            }
            // A panel with no context menu leaves the previous context menu on the list.
            if (panel.ContextMenu != null)
            {
                // The same Popup handler serves this menu, since it updates both the soft-key menu
                // and the context menu.
                senseListControl.ContextMenu = panel.ContextMenu;
                senseListControl.ContextMenu.Popup -= new EventHandler(menuItemMenu_Popup);
                senseListControl.ContextMenu.Popup += new EventHandler(menuItemMenu_Popup);
            }
        }
        private void menuItemExitTimeTracker_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void menuItemExport_Click(object sender, EventArgs e)
        {
            // The export form is shown modally within a DialogHelper scope and disposed once it
            // closes.
            using (DialogHelper helper = new DialogHelper(this))
            {
                SenseTimeTracker.Export.ExportForm frm = new SenseTimeTracker.Export.ExportForm();
                frm.ShowDialog();
                frm.Dispose();
            }

        }

        private void menuItemMenu_Popup(object sender, EventArgs e)
        {
            // An item is disabled only when nothing is focused and it is a CommonMenuItem marked
            // ContextSensitive; plain MenuItems stay enabled either way.
            foreach (MenuItem menu in menuItemMenu.MenuItems)
            {
                menu.Enabled = senseListControl.FocusedItem != null ||
                                !( menu is CommonMenuItem &&
                                 ((CommonMenuItem)menu).ContextSensitive);
            }

            // The list's context menu gets the same rule, whichever of the two menus raised Popup.
            foreach (MenuItem menu in senseListControl.ContextMenu.MenuItems)
            {
                menu.Enabled = senseListControl.FocusedItem != null ||
                                !(menu is CommonMenuItem &&
                                 ((CommonMenuItem)menu).ContextSensitive);
            }
        }

        private void menuItemAboutSenseSDK_Click(object sender, EventArgs e)
        {
            StedySoft.SenseSDK.DrawingCE.SenseAPIs.SenseAboutBox.Show();
        }

        private void menuItemAboutSenseTimeTracker_Click(object sender, EventArgs e)
        {
            // Shown modelessly, unlike the export form, so the main form keeps running meanwhile.
            AboutForm frm = new AboutForm();
            frm.Show();
        }

        private void menuItemUpdate_Click(object sender, EventArgs e)
        {
            Main.UpdateForm frm = new Main.UpdateForm();
            frm.Show();
        }
    }
}
