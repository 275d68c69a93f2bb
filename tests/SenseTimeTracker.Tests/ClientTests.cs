/*
 * Drives the clients slider panel and the Client class against the test database. It checks that
 * New, Copy and Duplicate store clients with the right projects, and that removing a client, after
 * it is confirmed, takes its projects, tasks and time cards with it. It also checks that removing
 * a client resets project and task filters that pointed at it. Each test binds a panel with
 * Data.Bind, answers the dialogs that menu commands raise through Dialogs handlers, then reads
 * results back through the business classes. The lookups with Single rely on the names from
 * TestEnvironment.Unique being distinct in the shared database.
 */
using System.Linq;
using System.Windows.Forms;
using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.Clients;
using SenseTimeTracker.Misc;
using SenseTimeTracker.Projects;
using StedySoft.SenseSDK;
using Xunit;

namespace SenseTimeTracker.Tests
{
    public class ClientTests
    {
        public ClientTests()
        {
            // xUnit makes a new instance for each test method, so this setup runs before every
            // test in the class.
            TestEnvironment.Ensure();
            TestEnvironment.CurrentUser();
        }

        [Fact]
        public void ClientsAreMadeCopiedAndDuplicatedThroughTheirPanel()
        {
            SenseListControl list;
            // Data.Bind returns the panel and hands back the list it fills; the test focuses items
            // in that list before each menu command.
            var panel = Data.Bind(form => new ClientsSliderPanel(form), out list);
            string name = TestEnvironment.Unique("Initech");

            // The one dialog expected from New is the client edit form, whose Name field is filled
            // in.
            using (new Dialogs(Dialogs.Fill(edit => Gui.Type(edit, Gui.TextItem(edit, "Name"), name))))
                Gui.Click(panel.Menu, "New");
            Client client = Client.Clients.Single(c => c.Name == name);
            // The original client gets a project and a task, so Copy and Duplicate can be told
            // apart by what they carry over.
            Task task = Data.Task(Data.Project(client));

            // Copy works on the focused client, so the original is focused first; the same is done
            // before Duplicate and the cancelled Copy.
            list.FocusedItem = Gui.Item<ClientDisplayItem>(list, item => item.Client.Id == client.Id);
            using (new Dialogs(Dialogs.Fill(edit => Gui.Type(edit, Gui.TextItem(edit, "Name"), name + " copy"))))
                Gui.Click(panel.Menu, "Copy");
            Client copy = Client.Clients.Single(c => c.Name == name + " copy");
            // A copy brings only the client record: no projects come with it.
            Assert.Empty(DatabaseManager.ClientAllProjects(copy.Id));

            list.FocusedItem = Gui.Item<ClientDisplayItem>(list, item => item.Client.Id == client.Id);
            using (new Dialogs(Dialogs.Fill(edit => Gui.Type(edit, Gui.TextItem(edit, "Name"), name + " twin"))))
                Gui.Click(panel.Menu, "Duplicate");
            Client twin = Client.Clients.Single(c => c.Name == name + " twin");
            // Duplicate brings the project tree: Single asserts that exactly one project and one
            // task were cloned. The task's Client field must name the twin, not the original.
            Project twinProject = Project.GetProject(DatabaseManager.ClientAllProjects(twin.Id).Single());
            Task twinTask = Task.GetTask(DatabaseManager.ProjectAllTasks(twinProject.Id).Single());
            Assert.Equal(task.Name, twinTask.Name);
            Assert.Equal(twin.Id, twinTask.Client);

            // A cancelled copy leaves nothing behind.
            list.FocusedItem = Gui.Item<ClientDisplayItem>(list, item => item.Client.Id == client.Id);
            int clients = Client.Clients.Count;
            // The edit form is closed with Cancel and nothing typed; the client count taken just
            // before must not change.
            using (new Dialogs(Dialogs.Fill(edit => { }, DialogResult.Cancel)))
                Gui.Click(panel.Menu, "Copy");
            Assert.Equal(clients, Client.Clients.Count);
        }

        [Fact]
        public void RemovingAClientWithProjectsAsksThenRemovesItsProjectsTasksAndCards()
        {
            // A full chain from client down to one two-hour time card, so the removal can be
            // checked at every level.
            Client client = Data.Client();
            Project project = Data.Project(client);
            Task task = Data.Task(project);
            TimeCard card = Data.Card(task, new System.DateTime(2026, 3, 2, 9, 0, 0), 2);

            // Answering No to the confirmation must leave the client in place.
            using (new Dialogs(Dialogs.Press(DialogResult.No)))
                Client.Delete(client.Id);
            Assert.NotNull(Client.GetClient(client.Id));

            using (var dialogs = new Dialogs(Dialogs.Press(DialogResult.Yes)))
            {
                Client.Delete(client.Id);
                // Zero unanswered shows that the Yes handler was used, so the confirmation was
                // really raised.
                Assert.Equal(0, dialogs.Unanswered);
            }
            Assert.Null(Client.GetClient(client.Id));
            Assert.Null(Project.GetProject(project.Id));
            Assert.Null(Task.GetTask(task.Id));
            Assert.Null(TimeCard.GetTimeCard(card.Id));
            // Data.Count calls Open on this shared connection, and ADO.NET refuses to open a
            // connection that is already open, so the delete must leave it closed.
            Assert.Equal(System.Data.ConnectionState.Closed, DatabaseManager.DbConnection.State);
        }

        [Fact]
        public void RemovingTheClientThatFiltersNameSetsThemBackToAll()
        {
            Client client = Data.Client();
            Project project = Data.Project(client);
            Client other = Data.Client();
            // The project and task filters are pointed at the client about to be removed, and the
            // task filter also at its project.
            Persistance.Instance.FilterForProjects.ClientFilter = client.Id;
            Persistance.Instance.FilterForTasks.ClientFilter = client.Id;
            Persistance.Instance.FilterForTasks.ProjectFilter = project.Id;
            SenseListControl list;
            var panel = Data.Bind(form => new ClientsSliderPanel(form), out list);
            list.FocusedItem = Gui.Item<ClientDisplayItem>(list, item => item.Client.Id == client.Id);
            // Both prompts that Remove raises for this client with a project are answered Yes.
            using (new Dialogs(Dialogs.Press(DialogResult.Yes), Dialogs.Press(DialogResult.Yes)))
                Gui.Click(panel.Menu, "Remove");
            // All three filters fall back to the All ids. This includes the project filter, whose
            // project went with the client.
            Assert.Equal(DatabaseManager.AllClientsId, Persistance.Instance.FilterForProjects.ClientFilter);
            Assert.Equal(DatabaseManager.AllClientsId, Persistance.Instance.FilterForTasks.ClientFilter);
            Assert.Equal(DatabaseManager.AllProjectsId, Persistance.Instance.FilterForTasks.ProjectFilter);

            // A new project starts on All, so a client is asked for before it is stored.
            var projects = Data.Bind(form => new ProjectsSliderPanel(form), out list);
            string name = TestEnvironment.Unique("after removal");
            // Expected in turn: the edit form with only a name, a prompt answered Retry because no
            // client is chosen, then the form again with its Client combo set to the other client.
            using (var dialogs = new Dialogs(
                Dialogs.Fill(edit => Gui.Type(edit, Gui.TextItem(edit, "Name"), name)),
                Dialogs.Press(DialogResult.Retry),
                Dialogs.Fill(edit => Gui.Item<SensePanelComboItem>(edit, item => item.LabelText == "Client:").SelectedValue = other.Id)))
            {
                Gui.Click(projects.Menu, "New");
                Assert.Equal(0, dialogs.Unanswered);
            }
            // The stored project belongs to the client chosen on the retry.
            Assert.Equal(other.Id, Project.Projects.Single(p => p.Name == name).ClientId);
        }
    }
}
