/*
 * Shows the project list, filtered by the client saved in Persistance.Instance.FilterForProjects
 * and ordered by the panel's saved sorting. The menu handlers open ProjectEditForm inside a
 * DialogHelper, write the result to the database, and then call Bind so the list shows the current
 * rows. Copy and duplicate first insert a copy of the project, then let the user edit it. A
 * cancelled edit deletes the copy; a confirmed duplicate also copies every task of the source
 * project to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StedySoft.SenseSDK;
using SenseTimeTracker.Misc;
using SenseTimeTracker.Reports;
using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.Main;
using System.Windows.Forms;
using SenseTimeTracker.Properties;

namespace SenseTimeTracker.Projects
{
    public class ProjectsSliderPanel : CommonSliderPanel<Project>
    // MenuEnty.All
    {

        public override string Name { get { return Resources.PanelProjectsName; } }

        public ProjectsSliderPanel(Form form)
            : base(form, "ProjectSmallIcon.png", "ProjectLargeIcon.png", MenuEnty.All)
        {
            // Sorting starts from the persisted project sort settings. The user may sort only by
            // name, type or number.
            sorting = Persistance.Instance.ProjectsSorting;
            sortColumns = SortColumn.Name | SortColumn.Type | SortColumn.Number;
        }

        protected override void MenuItemNewEntry_Click(object sender, System.EventArgs e)
        {
            using (DialogHelper dh = new DialogHelper(ownedForm))
            {
                ProjectEditForm projectEditForm = new ProjectEditForm();
                // A blank project is filled by the dialog and inserted only when the dialog
                // returns OK.
                projectEditForm.Project = new Project();
                // Include the client selected in the filter in the new project.
                projectEditForm.Project.ClientId = Persistance.Instance.FilterForProjects.ClientFilter;
                if (projectEditForm.ShowDialog() == DialogResult.OK)
                {
                    projectEditForm.Project.Insert();
                    // Update viewed ProjectDisplayItem list
                    Bind(senseListControl);
                }
            }
        }

        protected override void MenuItemEditEntry_Click(object sender, System.EventArgs e)
        {
            ProjectDisplayItem pdi = senseListControl.FocusedItem as ProjectDisplayItem;
            if (pdi != null)
            {
                // The list is rebound whatever the dialog returned.
                EditProject(pdi.Project.Id);
                // Update viewed ProjectDisplayItem list
                Bind(senseListControl);
            }
        }

        protected override void MenuItemCopyEntry_Click(object sender, System.EventArgs e)
        {
            CopyAndEditProject(false);
        }

        protected override void MenuItemDuplicateEntry_Click(object sender, System.EventArgs e)
        {
            CopyAndEditProject(true);
        }

        protected override void MenuItemRemoveEntry_Click(object sender, System.EventArgs e)
        {
            // Button2 makes No the default answer to the delete question.
            if (MessageBox.Show(Resources.DialogDeleteQuestion, Resources.DialogHeaderRemoveProject,
             MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)

            {
                ProjectDisplayItem pdi = senseListControl.FocusedItem as ProjectDisplayItem;
                if (pdi != null)
                {
                    Project.Delete(pdi.Project.Id);
                    // Update viewed ProjectDisplayItem list
                    Bind(senseListControl);
                }
            }
        }

        public override void Bind(SenseListControl senseListControl)
        {
            // Base binding runs first. The header and divider are then added before the project
            // items, because AddItem order is display order.
            base.Bind(senseListControl);

            // The Panel's filter is also the Project's panel filter
            filterItem.PrimaryText = string.Format("{0}: {1}", Resources.ClientLabel, DatabaseManager.ClientName(Persistance.Instance.FilterForProjects.ClientFilter));

            senseListControl.AddItem(new SensePanelDividerItem(string.Empty, Resources.ProjectsExplanation));

            // This is a deferred LINQ query, so the filter below reads the persisted client when
            // the sequence is enumerated, not when the query is declared.
            IEnumerable<Project> projects = from project in Project.Projects select project;

            // if "All clients" is not selected in the clients filter box, filter projects by client
            if (Persistance.Instance.FilterForProjects.ClientFilter != DatabaseManager.AllClientsId)
            {
                projects = from project in projects
                           where project.ClientId == Persistance.Instance.FilterForProjects.ClientFilter
                           select project;

            }

            // Sorting is applied after client filtering, so only matching projects are ordered.
            SortFilter(ref projects);

            foreach (Project project in projects)
            {
                senseListControl.AddItem(new ProjectDisplayItem { Project = project });
            }

        }

        public override void BindFilter()
        {
            SensePanelComboItem clientFilterComboBox = new SensePanelComboItem();
            clientFilterComboBox.LabelText = string.Format("{0}:", Resources.ClientLabel);
            clientFilterComboBox.ShowSeparator = true;
            // Fills the combo with the client choices.
            Binder.BindCombobox(clientFilterComboBox.Items, Guid.Empty, Guid.Empty, true, false);
            // The saved filter is applied before the change handler is attached, so this
            // assignment does not write back to the persisted state.
            clientFilterComboBox.SelectedValue = Persistance.Instance.FilterForProjects.ClientFilter;
            clientFilterComboBox.OnSelectedValueChanged += clientFilterComboBox_OnSelectedValueChanged;
            // If the saved client is not among the items, the first item is selected and its Guid
            // becomes the persisted filter.
            if (clientFilterComboBox.SelectedIndex == -1)
            {
                clientFilterComboBox.SelectedIndex = 0;
                Persistance.Instance.FilterForProjects.ClientFilter = (System.Guid)clientFilterComboBox.Items[0].Value;
            }

            BindFilter(clientFilterComboBox, Resources.ProjectsFilterHeader);

        }

        private void clientFilterComboBox_OnSelectedValueChanged(object Sender, object Value)
        {
            // Only stores the new client filter; the list is not rebound here.
            Persistance.Instance.FilterForProjects.ClientFilter = (System.Guid)Value;
        }

        /// <summary>
        /// Dialog helper method for editing a project
        /// </summary>
        /// <param name="projectId">The project to edit</param>
        /// <returns>Returns a DialogResult.OK if sessions were edited, if any other DialogResult editing was cancelled</returns>
        private DialogResult EditProject(Guid projectId)
        {
            // Cancel is returned unless the dialog confirms. Update runs only on OK.
            DialogResult result = DialogResult.Cancel;
            using (DialogHelper dh = new DialogHelper(ownedForm))
            {
                ProjectEditForm projectEditForm = new ProjectEditForm();
                projectEditForm.Project = Project.GetProject(projectId);
                if (projectEditForm.ShowDialog() == DialogResult.OK)
                {
                    projectEditForm.Project.Update();
                    result = DialogResult.OK;
                }
            }
            return result;
        }

        /// <summary>
        /// Copy Project and show editing dialog
        /// </summary>
        /// <param name="duplicate">true for making duplicate project with tasks (otherwise make copy without tasks)</param>
        private void CopyAndEditProject(bool duplicate)
        {
            // Only a focused project is copied; anything else does nothing.
            ProjectDisplayItem pdi = senseListControl.FocusedItem as ProjectDisplayItem;
            if (pdi == null)
                return;
            Guid sourceProjectId = pdi.Project.Id;
            // The copy is written to the database before the dialog opens, so the edit form loads
            // it by its new id.
            Guid newProjectId = Project.Copy(sourceProjectId);
            if (EditProject(newProjectId) == DialogResult.OK)
            {
                if (duplicate)
                {
                    // Tasks are copied from the source project to the new one only after the
                    // copy's edit is confirmed.
                    foreach (Guid taskId in DatabaseManager.ProjectAllTasks(sourceProjectId))
                    {                      
                        DatabaseManager.TaskCopy(taskId, newProjectId);
                    }
                }
            }
            else
            {
                // A cancelled edit removes the copy, so no unwanted project is left behind.
                Project.Delete(newProjectId);
            }

            // Update viewed ProjectDisplayItem list
            Bind(senseListControl);
        }
    }
}
