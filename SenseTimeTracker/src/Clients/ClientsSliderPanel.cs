using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

using StedySoft.SenseSDK;
using StedySoft.SenseSDK.DrawingCE;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;

using SenseTimeTracker.Main;
using SenseTimeTracker.Properties;
using SenseTimeTracker.Misc;
using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.CommonSenseControls;

namespace SenseTimeTracker.Clients
{
    /// <summary>
    /// Client list. All menu entries are enabled, and sorting is by name or type. Sort settings are
    /// stored in Persistance.ClientsSorting.
    /// </summary>
    public class ClientsSliderPanel : CommonSliderPanel<Client>
    {
        public ClientsSliderPanel(Form form)
            : base(form, "ClientSmallIcon.png", "ClientLargeIcon.png", MenuEnty.All)
        {
            sorting = Persistance.Instance.ClientsSorting;
            sortColumns = SortColumn.Name | SortColumn.Type;
        }

        #region SliderPanel implementation

        public override string Name
        {
            get { return Resources.PanelClientsName; }
        }

        #endregion

        #region Menu Event handling methods
        protected override void MenuItemNewEntry_Click(object sender, EventArgs e)
        {
            // Call the client edit form in order to create a new client
            using (DialogHelper helper = new DialogHelper(ownedForm))
            {
                ClientEditForm clientEditForm = new ClientEditForm();

                clientEditForm.Client = new Client();

                if (clientEditForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The client is inserted only after OK. If the dialog is cancelled, the new
                    // Client is dropped without being saved.
                    clientEditForm.Client.Insert();

                    // After that rebind the context panel with the new data
                    Bind(senseListControl);
                }
            }
        }

        protected override void MenuItemEditEntry_Click(object sender, EventArgs e)
        {
            ClientDisplayItem clientDisplayItem = senseListControl.FocusedItem as ClientDisplayItem;
    
            if (clientDisplayItem != null)
            {
                EditClient(clientDisplayItem.Client.Id);

                // Rebind the panel so that the changes are visible
                Bind(senseListControl);
            }
        }

        protected override void MenuItemCopyEntry_Click(object sender, EventArgs e)
        {
            CopyAndEditClient(false);
        }

        protected override void MenuItemDuplicateEntry_Click(object sender, EventArgs e)
        {
            CopyAndEditClient(true);
        }

        protected override void MenuItemRemoveEntry_Click(object sender, EventArgs e)
        {
            if (SenseMessageBox.Show(Resources.DialogDeleteQuestion, Resources.DialogHeaderRemoveClient, SenseMessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
            {
                ClientDisplayItem clientDisplayItem = senseListControl.FocusedItem as ClientDisplayItem;

                if (clientDisplayItem != null)
                {
                    // The confirmation is asked before checking for a focused client. If nothing
                    // is focused, Yes does nothing.
                    Client.Delete(clientDisplayItem.Client.Id);

                    Bind(senseListControl);
                }
            }
        }
        #endregion

        #region SliderPanel implementation
        public override void Bind(SenseListControl senseListControl)
        {
            // At first bind to the list control (also sets the current list control field)
            base.Bind(senseListControl);

            senseListControl.AddItem(new SensePanelDividerItem(string.Empty, Resources.ClientsExplanation));

            // Each rebind clears the list and re-reads all clients, so edits, copies and deletes
            // show up.
            IEnumerable<Client> clients = from client in Client.Clients select client;

            SortFilter(ref clients);

            foreach (Client client in clients)
            {
                senseListControl.AddItem(new ClientDisplayItem() {Client = client});
            }
        }

        public override void BindFilter()
        {
            BindFilter(Resources.ClientsFilterHeader);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Loads the client fresh by id, shows the edit form, and stores the client only on OK. It
        /// returns OK or Cancel so callers can undo preparation they did first.
        /// </summary>
        private DialogResult EditClient(Guid id)
        {
            // Set dialog result so that the calling method can distinguish
            // between the different cases
            DialogResult retValue = DialogResult.Cancel;

            // Call the client edit form in order to edit the client
            using (DialogHelper helper = new DialogHelper(ownedForm))
            {
                ClientEditForm clientEditForm = new ClientEditForm();

                clientEditForm.Client = Client.GetClient(id);

                if (clientEditForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    clientEditForm.Client.Update();

                    retValue = DialogResult.OK;
                }
                clientEditForm.Dispose();
            }

            return retValue;
        }

        /// <summary>
        /// Copies the focused client before showing the editor, so the form edits the stored copy.
        /// If the dialog is cancelled, the copy is deleted again. When duplicate is true, each
        /// project is also copied, along with its tasks, under the new client. This happens only
        /// after OK, so a cancel leaves no orphaned children.
        /// </summary>
        private void CopyAndEditClient(bool duplicate)
        {
            ClientDisplayItem clientDisplayItem = senseListControl.FocusedItem as ClientDisplayItem;

            if (clientDisplayItem != null)
            {
                Guid clientId = clientDisplayItem.Client.Id;

                Guid newClientId = DatabaseManager.ClientCopy(clientId);

                if (EditClient(newClientId) == DialogResult.OK)
                {
                    // Insert child project/task pairs if required
                    if (duplicate)
                    {
                        foreach (Guid projectId in DatabaseManager.ClientAllProjects(clientId))
                        {
                            // The tasks must attach to the new project id returned here, not to
                            // the source project.
                            Guid childProject = Project.Copy(projectId, newClientId);

                            // Copy all tasks of this project
                            foreach (Guid taskId in DatabaseManager.ProjectAllTasks(projectId))
                            {
                                DatabaseManager.TaskCopy(taskId, childProject);
                            }
                        }
                    }
                }
                else
                {
                    Client.Delete(newClientId);
                }

                // Rebind the panel so that the changes are visible
                Bind(senseListControl);
            }
        }
        #endregion
    }

    public class ClientDisplayItem : CommonSenseDisplayPanelItem
    {
        #region Data

        private BusinessLayer.Client client;

        #endregion

        #region Construction

        /// <summary>
        /// Two text rows fit into the 50-pixel height.
        /// </summary>
        public ClientDisplayItem()
        {
            // Set the height property
            this.Height = 50;
        }

        #endregion

        #region Properties

        public BusinessLayer.Client Client
        {
            set { client = value; }
            get { return client; }
        }
        #endregion

        #region overridden CommonSenseDisplayPanelItem methods
        public override void OnRender(Graphics g)
        {
            // Paint the control's contents

            // Create the control elements
            using (Brush brush = new SolidBrush(Color.Black))
            {
                using (Brush selectedTextBrush = new SolidBrush(Color.Gray))
                {
                    using (Font nameFont = new Font("Helvetica Neue OTS", 9, FontStyle.Regular))
                    {
                        using (Font typeFont = new Font("Helvetica Neue OTS", 7, FontStyle.Regular))
                        {
                            // Draw a rectangle if the control is selected
                            if (selected)
                            {
                                g.FillRectangle(selectedTextBrush, ClientRectangle);
                            }

                            // Display the text data
                            SizeF nameStringSize = g.MeasureString(client.Name, nameFont);

                            // The name is vertically centred at a quarter of the height. For
                            // example, at 50 pixels high with a 12-pixel text height, y is Top +
                            // 12.5 - 6, which is Top + 6.5.
                            g.DrawString(client.Name,
                                         nameFont,
                                         brush,
                                         ClientRectangle.Left + 8,
                                         ((ClientRectangle.Top + ((ClientRectangle.Height / 4) - (nameStringSize.Height / 2F)))));

                            SizeF typeStringSize = g.MeasureString(client.Type, typeFont);

                            // The type is centred at three quarters of the height. For example, at
                            // 50 pixels high with a 10-pixel text height, y is Top + 37.5 - 5,
                            // which is Top + 32.5. The integer division comes first, so 150 / 4
                            // gives 37 before the float is subtracted.
                            g.DrawString(client.Type,
                                         typeFont,
                                         brush,
                                         ClientRectangle.Left + 8,
                                         ((ClientRectangle.Top + (((ClientRectangle.Height * 3) / 4) - (typeStringSize.Height / 2F)))));

                        }
                    }
                }
            }

            base.OnRender(g);
        }
        #endregion
    }
}
