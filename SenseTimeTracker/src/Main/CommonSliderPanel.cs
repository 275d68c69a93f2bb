/*
 * Serves as the generic base for list panels whose entries implement IColumnSortable. It builds
 * the panel's main and context menus from a MenuEnty flag set, adds a filter header item on Bind,
 * and sorts a derived panel's entries by the column and order held in a Persistance.Sorting
 * object. Derived panels call base.Bind, pass their items through SortFilter before adding them,
 * and override the empty menu handlers. The sort column and sort order combo boxes are static and
 * shared, so BindFilter records the current list control and sorting in static fields that the
 * static change handlers then update and persist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;
using StedySoft.SenseSDK;
using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.Misc;
using SenseTimeTracker.Properties;
using SortOrder = SenseTimeTracker.Misc.SortOrder;

namespace SenseTimeTracker.Main
{
    public abstract class CommonSliderPanel<T> : SliderPanel where T : IColumnSortable
    {
        #region Data

        /// <summary>
        /// Created in Bind; SortFilter writes the current sort description into its secondary text,
        /// so Bind must run before SortFilter.
        /// </summary>
        protected SensePanelMoreItem filterItem;
        /// <summary>
        /// Set by the derived constructor (ClientsSliderPanel uses
        /// Persistance.Instance.ClientsSorting) and read by SortFilter and BindFilter.
        /// </summary>
        protected Misc.Persistance.Sorting sorting;
        /// <summary>
        /// Flag set of the columns this panel may sort by; BindFilter lists only the enum values
        /// whose flag intersects it.
        /// </summary>
        protected SortColumn sortColumns;

        /// <summary>
        /// Static fields of a generic class are shared by every panel built with the same T, so one
        /// pair of combo boxes serves all of them.
        /// </summary>
        static SensePanelComboItem sortColumnComboBox;
        static SensePanelComboItem sortOrderComboBox;
        /// <summary>
        /// Point at the panel that last called BindFilter for this T, because the static change
        /// handlers have no instance to work on.
        /// </summary>
        static SenseListControl theSenseListControl;
        static Misc.Persistance.Sorting theSorting;

        private CommonMenuItem menuItemNewEntry;
        private CommonMenuItem menuItemEditEntry;
        private CommonMenuItem menuItemRemoveEntry;
        private CommonMenuItem menuItemCopyEntry;
        private CommonMenuItem menuItemDuplicateEntry;

        private CommonMenuItem contextMenuItemNewEntry;
        private CommonMenuItem contextMenuItemEditEntry;
        private CommonMenuItem contextMenuItemCopyEntry;
        private CommonMenuItem contextMenuItemDuplicateEntry;
        private CommonMenuItem contextMenuItemRemoveEntry;

        #endregion

        #region Construction

        /// <summary>
        /// Runs once per closed type T, before its first use. The order combo box gets every
        /// SortOrder value here and is never refilled, whereas the column combo box is refilled in
        /// each BindFilter.
        /// </summary>
        static CommonSliderPanel()
        {
            sortColumnComboBox = new SensePanelComboItem();
            sortColumnComboBox.LabelText = string.Format("{0}:", Resources.SortedByLabel);
            sortColumnComboBox.ShowSeparator = true;

            sortColumnComboBox.OnSelectedValueChanged += new SensePanelComboItem.SelectedValueChangedEventHandler(sortColumnComboBox_OnSelectedValueChanged);

            sortOrderComboBox = new SensePanelComboItem();
            sortOrderComboBox.LabelText = string.Format("{0}:", Resources.SortOrderLabel);
            sortOrderComboBox.ShowSeparator = true;

            foreach (KeyValuePair<object,string> value in EnumExtension.GetValues(typeof(SortOrder)))
            {
                sortOrderComboBox.Items.Add(new SensePanelComboItem.Item(value.Value,value.Key));
            }

            sortOrderComboBox.OnSelectedValueChanged += new SensePanelComboItem.SelectedValueChangedEventHandler(sortOrderComboBox_OnSelectedValueChanged);

        }

        /// <summary>
        /// Each MenuEnty flag present in menuEntry adds a matching pair of items to the main menu
        /// and the context menu, both wired to the same virtual handler. Fields for absent flags
        /// stay null. For example, MenuEnty.New | MenuEnty.Remove yields two items in each menu.
        /// </summary>
        public CommonSliderPanel(Form form, String smallIconName, String largeIconName, MenuEnty menuEntry)
            : base(form, smallIconName, largeIconName)
        {
            // New Main Menu
            menuItem = new MenuItem();
            menuItem.Text = Resources.MenuItemMenu;

            // New Context Menu
            contextMenu = new ContextMenu();

            if ((menuEntry & MenuEnty.New) != 0)
            {
                // Main Menu Item
                menuItemNewEntry = new CommonMenuItem();
                menuItemNewEntry.Text = Resources.MenuItemNew;
                // Only the two New items set ContextSensitive to false; the other items keep the
                // default.
                menuItemNewEntry.ContextSensitive = false;
                menuItemNewEntry.Click += new EventHandler(MenuItemNewEntry_Click);

                menuItem.MenuItems.Add(menuItemNewEntry);

                // Context Menu Item
                contextMenuItemNewEntry = new CommonMenuItem();
                contextMenuItemNewEntry.Text = Resources.MenuItemNew;
                contextMenuItemNewEntry.ContextSensitive = false;
                contextMenuItemNewEntry.Click += new EventHandler(MenuItemNewEntry_Click);

                contextMenu.MenuItems.Add(contextMenuItemNewEntry);
            }

            if ((menuEntry & MenuEnty.Edit) != 0)
            {
                // Main Menu Item
                menuItemEditEntry = new CommonMenuItem();
                menuItemEditEntry.Text = Resources.MenuItemEdit;
                menuItemEditEntry.Click += new EventHandler(MenuItemEditEntry_Click);

                menuItem.MenuItems.Add(menuItemEditEntry);

                // Context Menu Item
                contextMenuItemEditEntry = new CommonMenuItem();
                contextMenuItemEditEntry.Text = Resources.MenuItemEdit;
                contextMenuItemEditEntry.Click += new EventHandler(MenuItemEditEntry_Click);

                contextMenu.MenuItems.Add(contextMenuItemEditEntry);
            }

            if ((menuEntry & MenuEnty.Copy) != 0)
            {
                // Main Menu Item
                menuItemCopyEntry = new CommonMenuItem();
                menuItemCopyEntry.Text = Resources.MenuItemCopy;
                menuItemCopyEntry.Click += new EventHandler(MenuItemCopyEntry_Click);

                menuItem.MenuItems.Add(menuItemCopyEntry);

                // Context Menu Item
                contextMenuItemCopyEntry = new CommonMenuItem();
                contextMenuItemCopyEntry.Text = Resources.MenuItemCopy;
                contextMenuItemCopyEntry.Click += new EventHandler(MenuItemCopyEntry_Click);

                contextMenu.MenuItems.Add(contextMenuItemCopyEntry);
            }

            if ((menuEntry & MenuEnty.Duplicate) != 0)
            {
                // Main Menu Item
                menuItemDuplicateEntry = new CommonMenuItem();
                menuItemDuplicateEntry.Text = Resources.MenuItemDuplicate;
                menuItemDuplicateEntry.Click += new EventHandler(MenuItemDuplicateEntry_Click);

                menuItem.MenuItems.Add(menuItemDuplicateEntry);

                // Context Menu Item
                contextMenuItemDuplicateEntry = new CommonMenuItem();
                contextMenuItemDuplicateEntry.Text = Resources.MenuItemDuplicate;
                contextMenuItemDuplicateEntry.Click += new EventHandler(MenuItemDuplicateEntry_Click);

                contextMenu.MenuItems.Add(contextMenuItemDuplicateEntry);
            }

            if ((menuEntry & MenuEnty.Remove) != 0)
            {
                // Main Menu Item
                menuItemRemoveEntry = new CommonMenuItem();
                menuItemRemoveEntry.Text = Resources.MenuItemRemove;
                menuItemRemoveEntry.Click += new EventHandler(MenuItemRemoveEntry_Click);

                menuItem.MenuItems.Add(menuItemRemoveEntry);

                // Context Menu Item
                contextMenuItemRemoveEntry = new CommonMenuItem();
                contextMenuItemRemoveEntry.Text = Resources.MenuItemRemove;
                contextMenuItemRemoveEntry.Click += new EventHandler(MenuItemRemoveEntry_Click);

                contextMenu.MenuItems.Add(contextMenuItemRemoveEntry);
            }

        }

        #endregion

        #region SliderPanel implementation
        /// <summary>
        /// Derived overrides call this first, so the filter item sits above the items they add.
        /// </summary>
        public override void Bind(SenseListControl senseListControl)
        {
            // Bind to list control
            base.Bind(senseListControl);

            // Add the filter item control
            filterItem = new SensePanelMoreItem();
            filterItem.ShowSeparator = true;

            senseListControl.AddItem(filterItem);
        }
        #endregion

        #region public methods
        public void BindFilter(SenseListControl.ISenseListItem[] items, string header)
        {
            // Call base implementation
            base.BindFilter();

            // Recorded first so the static change handlers act on this panel's list control and
            // sorting from here on.
            theSenseListControl = this.senseListControl;
            theSorting = sorting;

            // sortColumnComboBox shall only indicate sortable columns
            sortColumnComboBox.Items.Clear();

            // Set the enable state of the sortColumnComboBox according to the defined sort column
            sortColumnComboBox.Enabled = sorting.Order != SortOrder.Unsorted;

            // Populate the available sort columns from resources
            foreach (KeyValuePair<object, string> sortColumnValue in EnumExtension.GetValues(typeof(SortColumn)))
            {
                // The enum values are tested as flags. With sortColumns = Name | Type, as in
                // ClientsSliderPanel, only the Name and Type entries are offered.
                if (((SortColumn)sortColumnValue.Key & sortColumns) != 0)
                {
                    sortColumnComboBox.Items.Add(new SensePanelComboItem.Item(sortColumnValue.Value,sortColumnValue.Key));
                }
            }

            // Set the currently selected item values for both combo boxes
            sortColumnComboBox.SelectedValue = sorting.Column;
            // Both combo boxes show the stored sorting; the column is selected only after its item
            // list has been rebuilt for this panel.
            sortOrderComboBox.SelectedValue = sorting.Order;

            // Populate the SenseListControl
            senseListControl.Clear();
            // The list is rebuilt from scratch in this order: header divider, then the caller's
            // items as given, then the two shared combo boxes at the bottom.
            senseListControl.AddItem(new SensePanelDividerItem(string.Empty, header));

            // Add all items that are found in list parameter
            foreach (SenseListControl.ISenseListItem senseListItem in items)
            {
                senseListControl.AddItem(senseListItem);
            }

            senseListControl.AddItem(sortColumnComboBox);
            senseListControl.AddItem(sortOrderComboBox);
        }

        /// <summary>
        /// Walks all SortColumn values to find the one equal to sorting.Column, which supplies both
        /// the key selector and the display name for the filter text. If none matches, the
        /// collection and the filter text are left as they were.
        /// </summary>
        protected void SortFilter(ref IEnumerable<T> collection)
        {
            // Sort the collection according to the user defined sorting criteria
            foreach (KeyValuePair<object, string> sortColumnValue in EnumExtension.GetValues(typeof(SortColumn)))
            {
                // Find the currently defined sort column entry in the EnumExtension collection
                if ((SortColumn)sortColumnValue.Key == sorting.Column)
                {
                    switch (sorting.Order)
                    {
                        case SortOrder.Ascending:

                            // OrderBy is deferred, so the sort runs when the caller enumerates the
                            // collection. For example, Column Name with Order Ascending orders
                            // entries by Name and formats Resources.SortedByAscending with the
                            // column's display string from EnumExtension.
                            collection = collection.OrderBy(filter => SortColumnValue(filter, (SortColumn)sortColumnValue.Key));
                            filterItem.SecondaryText = string.Format(Resources.SortedByAscending, sortColumnValue.Value);
                            break;

                        case SortOrder.Descending:

                            collection = collection.OrderByDescending(filter => SortColumnValue(filter, (SortColumn)sortColumnValue.Key));
                            filterItem.SecondaryText = string.Format(Resources.SortedByDescending, sortColumnValue.Value);
                            break;

                        case SortOrder.Unsorted:

                            // Unsorted keeps the collection in its source order and only updates
                            // the filter text.
                            filterItem.SecondaryText = Resources.SortedByUnsorted;
                            break;
                    }
                }
            }

        }

        /// <summary>
        /// Keys are returned as object, so LINQ orders them with the default comparer of the boxed
        /// values' runtime type. Any value outside the six listed columns, including a combination
        /// of flags, throws NotSupportedException when the sort is enumerated.
        /// </summary>
        private object SortColumnValue(IColumnSortable sortableColumn, SortColumn sortColumn)
        {
            switch (sortColumn)
            {
                case SortColumn.Name:
                    return sortableColumn.Name;

                case SortColumn.Type:
                    return sortableColumn.Type;

                case SortColumn.Number:
                    return sortableColumn.Number;

                case SortColumn.Description:
                    return sortableColumn.Description;

                case SortColumn.Date:
                    return sortableColumn.Date;

                case SortColumn.Duration:
                    return sortableColumn.Duration;

                default:
                    throw new NotSupportedException();
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Convenience overloads wrap one item, or none, in an array; ClientsSliderPanel uses the
        /// header-only form.
        /// </summary>
        public void BindFilter(SenseListControl.ISenseListItem item, string header)
        {
            BindFilter(new SenseListControl.ISenseListItem[] { item }, header);
        }

        public void BindFilter(string header)
        {
            BindFilter(new SenseListControl.ISenseListItem[] { }, header);
        }
        #endregion

        #region Event handling methods
        private static void sortColumnComboBox_OnSelectedValueChanged(object Sender, object Value)
        {
            // Updates the sorting of the panel recorded by the last BindFilter and then saves all
            // persisted settings at once.
            theSorting.Column = (SortColumn)Value;
            Persistance.Instance.Serialize();
        }

        /// <summary>
        /// Besides saving the order, this disables the column choice for Unsorted and repaints the
        /// list recorded by the last BindFilter.
        /// </summary>
        private static void sortOrderComboBox_OnSelectedValueChanged(object Sender, object Value)
        {
            theSorting.Order = (SortOrder)Value;
            Persistance.Instance.Serialize();

            // Change the enable state of the sortColumnComboBox according to the newly defined sort order
            sortColumnComboBox.Enabled = (SortOrder)Value != SortOrder.Unsorted;

            // Force a repaint of the list
            theSenseListControl.Invalidate();
        }

        /// <summary>
        /// These are empty defaults, so a panel only overrides the commands it offers;
        /// ClientsSliderPanel overrides all five.
        /// </summary>
        protected virtual void MenuItemNewEntry_Click(object sender, EventArgs e)
        {
        }

        protected virtual void MenuItemEditEntry_Click(object sender, EventArgs e)
        {
        }

        protected virtual void MenuItemRemoveEntry_Click(object sender, EventArgs e)
        {
        }

        protected virtual void MenuItemCopyEntry_Click(object sender, EventArgs e)
        {
        }

        protected virtual void MenuItemDuplicateEntry_Click(object sender, EventArgs e)
        {
        }
        #endregion

    }
}
