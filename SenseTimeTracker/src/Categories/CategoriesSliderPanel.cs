/*
 * Shows the category list in a slider panel and handles its New, Edit and Remove menu entries.
 * Bind fills the list from Category.Categories without the reserved unknown category, then sorts
 * and filters it through the base class. Every menu action that changes the database rebinds
 * afterwards, so the list shows the stored state.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using StedySoft.SenseSDK;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;
using SenseTimeTracker.Main;
using SenseTimeTracker.Misc;
using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.Properties;

namespace SenseTimeTracker.Categories
{
    public class CategoriesSliderPanel : CommonSliderPanel<Category>
    {
        public CategoriesSliderPanel(Form form)
            : base(form, "CategoriesSmallIcon.png", "CategoriesLargeIcon.png", MenuEnty.New | MenuEnty.Edit | MenuEnty.Remove)
        {
            // Restores the saved sort setting; sortColumns names only the Name column.
            sorting = Persistance.Instance.CategoriesSorting;
            sortColumns = SortColumn.Name;
        }

        public override string Name
        {
            get
            {
                return Resources.PanelCategoriesName;
            }
        }

        public override void Bind(SenseListControl senseList)
        {
            base.Bind(senseList);

            senseList.AddItem(new SensePanelDividerItem(string.Empty, Resources.CategoriesExplanation));

            // Do not show the default unknown catories Id on UI
            var categories = Category.Categories.Where(category => category.Id != DatabaseManager.UnknownTaskCategoryId);
            // SortFilter replaces the sequence, passed by reference, with the sorted and filtered
            // one before any items are created.
            SortFilter(ref categories);

            foreach (var category in categories)
            {
                // Each item carries its Category object, which the edit and remove handlers read
                // back from the focused item.
                senseList.AddItem(new CategoryDisplayItem() {
                    Category = category
                    }
                );
            }
        }

        public override void BindFilter()
        {
            BindFilter(Resources.CategoriesFilterHeader);
        }

        protected override void MenuItemNewEntry_Click(object sender, EventArgs e)
        {
            using (new DialogHelper(ownedForm))
            {
                // The id is generated here because Insert writes whatever Id the category already
                // holds.
                var dialog = new CategoryEditForm
                {
                    Category = new Category() { Id = Guid.NewGuid() }
                };

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    dialog.Category.Insert();
                    // Rebinding reloads from the database, so the new row appears in its sorted
                    // place.
                    Bind(senseListControl);
                }
            }
        }

        protected override void MenuItemEditEntry_Click(object sender, EventArgs e)
        {
            var item = senseListControl.FocusedItem as CategoryDisplayItem;

            if (item != null)
            {
                using (new DialogHelper(ownedForm))
                {
                    // The dialog receives the displayed Category object itself, and Update then
                    // writes that object's current Name back by its Id.
                    var dialog = new CategoryEditForm
                    {
                        Category = item.Category
                    };
 
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        dialog.Category.Update();
                        Bind(senseListControl);
                    }
                }
            }
        }

        protected override void MenuItemRemoveEntry_Click(object sender, EventArgs e)
        {
            var item = senseListControl.FocusedItem as CategoryDisplayItem;

            if (item != null)
            {
                // Default unknown category cannot be removed
                if (item.Category.Id == DatabaseManager.UnknownTaskCategoryId)
                {
                    SenseMessageBox.Show(Resources.DialogMessageCategoryRemoveWarning, Resources.DialogHeaderRemoveCategory, SenseMessageBoxButtons.OK);
                    return;
                }

                if (SenseMessageBox.Show(Resources.DialogDeleteQuestion, Resources.DialogHeaderRemoveCategory, SenseMessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // Delete may show a second prompt of its own when the first delete fails,
                    // offering to remove the category's tasks and time records too.
                    Category.Delete(item.Category.Id);
                    Bind(senseListControl);
                }
            }
        }
    }
}
