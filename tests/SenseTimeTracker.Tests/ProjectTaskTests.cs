/*
 * Tests the projects and tasks panels through their menus, with modal dialogs answered by a
 * Dialogs queue. Each test makes its records with the Data helpers and binds a panel into a list.
 * It focuses an item and clicks a menu entry, then checks the stored projects and tasks. The tests
 * cover copying and duplicating projects, removing a project together with its tasks, filtering
 * and sorting projects by client, copying a task with a new estimate, and the task combo's
 * location text.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.Misc;
using SenseTimeTracker.Projects;
using SenseTimeTracker.Reports;
using SenseTimeTracker.Tasks;
using StedySoft.SenseSDK;
using Xunit;

namespace SenseTimeTracker.Tests
{
    public class ProjectTaskTests
    {
        /// <summary>
        /// Ensure makes sure the test environment is prepared before any data is made, and
        /// CurrentUser makes the tests' user current.
        /// </summary>
        public ProjectTaskTests()
        {
            TestEnvironment.Ensure();
            TestEnvironment.CurrentUser();
        }

        [Fact]
        public void ProjectsAreCopiedWithTheirClientAndDuplicatedWithTheirTasks()
        {
            Client client = Data.Client();
            Project project = Data.Project(client);
            Task task = Data.Task(project);
            SenseListControl list;
            var panel = Data.Bind(form => new ProjectsSliderPanel(form), out list);

            // With the explanation focused, Copy copies nothing.
            int projects = Project.Projects.Count;
            // Copy with the divider focused must leave the project count unchanged, because there
            // is no project to copy.
            list.FocusedItem = Gui.Item<SensePanelDividerItem>(list, item => true);
            Gui.Click(panel.Menu, "Copy");
            Assert.Equal(projects, Project.Projects.Count);

            list.FocusedItem = Gui.Item<ProjectDisplayItem>(list, item => item.Project.Id == project.Id);
            // Copy opens an edit form. Fill types a new name into its Name item and closes the
            // form with OK. The copy is then found by that name; it keeps the client but has no
            // tasks.
            using (new Dialogs(Dialogs.Fill(edit => Gui.Type(edit, Gui.TextItem(edit, "Name"), project.Name + " copy"))))
                Gui.Click(panel.Menu, "Copy");
            Project copy = Project.Projects.Single(p => p.Name == project.Name + " copy");
            Assert.Equal(client.Id, copy.ClientId);
            Assert.Empty(DatabaseManager.ProjectAllTasks(copy.Id));

            list.FocusedItem = Gui.Item<ProjectDisplayItem>(list, item => item.Project.Id == project.Id);
            // Duplicate differs from Copy: the twin's single task has the same name as the
            // original task.
            using (new Dialogs(Dialogs.Fill(edit => Gui.Type(edit, Gui.TextItem(edit, "Name"), project.Name + " twin"))))
                Gui.Click(panel.Menu, "Duplicate");
            Project twin = Project.Projects.Single(p => p.Name == project.Name + " twin");
            Assert.Equal(task.Name, Task.GetTask(DatabaseManager.ProjectAllTasks(twin.Id).Single()).Name);

            // The twin has a task, so its removal asks a second time before taking the task along.
            list.FocusedItem = Gui.Item<ProjectDisplayItem>(list, item => item.Project.Id == twin.Id);
            // Two Yes answers are queued, and Unanswered being 0 shows that both confirmations
            // appeared.
            using (var dialogs = new Dialogs(Dialogs.Press(DialogResult.Yes), Dialogs.Press(DialogResult.Yes)))
            {
                Gui.Click(panel.Menu, "Remove");
                Assert.Equal(0, dialogs.Unanswered);
            }
            Assert.Null(Project.GetProject(twin.Id));
            Assert.Empty(DatabaseManager.ProjectAllTasks(twin.Id));
        }

        [Fact]
        public void TheProjectsFilterPageFiltersByClientAndSorts()
        {
            Client client = Data.Client();
            // "b" is made before "a", so the expected order b, a can come only from the descending
            // sort. The project under a second client must be filtered out.
            Project b = Data.Project(client, "b");
            Project a = Data.Project(client, "a");
            Data.Project(Data.Client());
            SenseListControl list;
            var panel = Data.Bind(form => new ProjectsSliderPanel(form), out list);
            // Hooks up the panel's own show and hide handlers by hand, so that tapping list[0]
            // opens its child items and ShowParent returns to the list with the new filter
            // applied.
            list.OnShowItemChildren += panel.senseListCtrl_OnShowItemChildren;
            list.OnHideItemChildren += panel.senseListCtrl_OnHideItemChildren;

            Gui.Tap(list, list[0]);
            Gui.Item<SensePanelComboItem>(list, item => item.LabelText == "Client:").SelectedValue = client.Id;
            Gui.Item<SensePanelComboItem>(list, item => item.LabelText == "Sort order:").SelectedValue = SenseTimeTracker.Misc.SortOrder.Descending;
            list.ShowParent();

            Assert.Equal(new[] { b.Id, a.Id }, Gui.Items<ProjectDisplayItem>(list).Select(item => item.Project.Id));
            // Puts the persisted sort order and client filter back for later tests.
            Persistance.Instance.ProjectsSorting.Order = SenseTimeTracker.Misc.SortOrder.Ascending;
            Persistance.Instance.FilterForProjects.ClientFilter = DatabaseManager.AllClientsId;
        }

        [Fact]
        public void ATaskCopyKeepsItsProjectAndTheEstimateComesFromTheNumberBox()
        {
            Project project = Data.Project(Data.Client());
            Task task = Data.Task(project, estimate: 5);
            // Finished tasks are hidden, so the copy, marked Completed, should drop out of the
            // list.
            Persistance.Instance.FilterForTasks.DisplayFinishedTasks = false;
            SenseListControl list;
            var panel = Data.Bind(form => new TasksSliderPanel(form), out list);

            list.FocusedItem = Gui.Item<TaskDisplayItem>(list, item => item.Task.Id == task.Id);
            // Fill's tap on the numeric item opens a second modal form while the edit form's
            // answer is still running. Dialogs skips busy forms, so that second form takes the
            // second answer, which sets 12 and presses OK. Fill then closes the edit form with OK.
            using (new Dialogs(
                Dialogs.Fill(edit =>
                {
                    Gui.Type(edit, Gui.TextItem(edit, "Name"), task.Name + " copy");
                    Gui.Tap(edit, Gui.Item<SensePanelNumericItem>(edit, item => true));
                    Gui.Tap(edit, Gui.Item<SensePanelCheckboxItem>(edit, item => item.PrimaryText == "Completed:"));
                }),
                form =>
                {
                    Gui.Controls<NumericUpDown>(form).Single().Value = 12;
                    Dialogs.Press(DialogResult.OK)(form);
                }))
                Gui.Click(panel.Menu, "Copy");

            // Each task listed in Task.Tasks is read again through Task.GetTask before its fields
            // are compared.
            Task copy = Task.Tasks.Select(t => Task.GetTask(t.Id)).Single(t => t.Name == task.Name + " copy");
            Assert.Equal(project.Id, copy.Project);
            Assert.Equal(12, copy.EstimatedTime);
            Assert.True(copy.Completed);
            // Completed tasks are left out of the list until the filter shows them.
            panel.Bind(list);
            Assert.DoesNotContain(Gui.Items<TaskDisplayItem>(list), item => item.Task.Id == copy.Id);
            Assert.Contains(Gui.Items<TaskDisplayItem>(list), item => item.Task.Id == task.Id);

            list.FocusedItem = Gui.Item<TaskDisplayItem>(list, item => item.Task.Id == task.Id);
            // A single Yes is enough to remove the original task, and GetTask then returns null.
            using (new Dialogs(Dialogs.Press(DialogResult.Yes)))
                Gui.Click(panel.Menu, "Remove");
            Assert.Null(Task.GetTask(task.Id));
        }

        [Fact]
        public void TheTaskComboListsTheLocationOfTasksThatExportIt()
        {
            Project project = Data.Project(Data.Client());
            Task task = Data.Task(project);
            // Only this task has a location and exports it; the "plain" task has neither.
            task.Location = "Berlin";
            task.TerpExportLocation = true;
            task.Update();
            Data.Task(project, "plain");

            var combo = new SensePanelComboItem();
            Binder.BindCombobox(combo.Items, project.ClientId, project.Id, false, true);

            // The exporting task's entry reads as its name followed by " Berlin"; the plain task's
            // entry starts with "plain" and has no location.
            Assert.Contains(combo.Items, item => item.ToString() == task.Name + " Berlin");
            Assert.Contains(combo.Items, item => item.ToString().StartsWith("plain") && !item.ToString().Contains("Berlin"));
        }
    }
}
