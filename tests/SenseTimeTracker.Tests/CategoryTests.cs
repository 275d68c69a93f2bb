/*
 * Drives the categories panel through its menu as a user would, with each dialog answered in
 * advance through Dialogs. A category is created, renamed and then removed along with a task and a
 * time card that depend on it. The constructor prepares the environment and a current user before
 * every test.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.Categories;
using SenseTimeTracker.Misc;
using StedySoft.SenseSDK;
using Xunit;

namespace SenseTimeTracker.Tests
{
    public class CategoryTests
    {
        public CategoryTests()
        {
            TestEnvironment.Ensure();
            TestEnvironment.CurrentUser();
        }

        [Fact]
        public void CategoriesAreMadeRenamedAndRemovedWithTheirTasks()
        {
            SenseListControl list;
            var panel = Data.Bind(form => new CategoriesSliderPanel(form), out list);
            string name = TestEnvironment.Unique("Meetings");

            // The Fill answer types the name into the edit dialog that New opens.
            using (new Dialogs(Dialogs.Fill(edit => Gui.Type(edit, Gui.TextItem(edit, "Name"), name))))
                Gui.Click(panel.Menu, "New");
            Category category = Category.Categories.Single(c => c.Name == name);

            // Edit and Remove act on the list's focused item, so it is set before each.
            list.FocusedItem = Gui.Item<CategoryDisplayItem>(list, item => item.Category.Id == category.Id);
            using (new Dialogs(Dialogs.Fill(edit => Gui.Type(edit, Gui.TextItem(edit, "Name"), name + " weekly"))))
                Gui.Click(panel.Menu, "Edit");
            Assert.Contains(Category.Categories, c => c.Id == category.Id && c.Name == name + " weekly");

            // The unknown category is never listed, so it cannot be chosen for removal.
            Assert.DoesNotContain(Gui.Items<CategoryDisplayItem>(list), item => item.Category.Id == DatabaseManager.UnknownTaskCategoryId);

            Task task = Data.Task(Data.Project(Data.Client()), category: category.Id);
            TimeCard card = Data.Card(task, new DateTime(2026, 2, 2, 9, 0, 0), 1);
            list.FocusedItem = Gui.Item<CategoryDisplayItem>(list, item => item.Category.Id == category.Id);
            // Remove is expected to ask twice; Unanswered being 0 shows both prepared Yes answers
            // were used.
            using (var dialogs = new Dialogs(Dialogs.Press(DialogResult.Yes), Dialogs.Press(DialogResult.Yes)))
            {
                Gui.Click(panel.Menu, "Remove");
                Assert.Equal(0, dialogs.Unanswered);
            }
            // After removal the category, its task and that task's time card are all gone.
            Assert.DoesNotContain(Category.Categories, c => c.Id == category.Id);
            Assert.Null(Task.GetTask(task.Id));
            Assert.Null(TimeCard.GetTimeCard(card.Id));
        }
    }
}
