/*
 * A list panel for tasks that shows the tasks which pass the persisted client, project and
 * finished-task filters, sorted by the panel's sort settings. Its menu handlers open TaskEditForm
 * or ask for confirmation, write the change to the database and then call Bind again, so the list
 * always shows the stored state. BindFilter builds the filter controls, and each control writes
 * its choice back into Persistance.Instance.FilterForTasks, which Bind reads when it next fills
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using StedySoft.SenseSDK;
using StedySoft.SenseSDK.DrawingCE.SenseAPIs;
using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.Main;
using SenseTimeTracker.Misc;
using SenseTimeTracker.Properties;

namespace SenseTimeTracker.Tasks
{
  public class TasksSliderPanel : CommonSliderPanel<Task>
  {

    public TasksSliderPanel(Form form)
      : base(form, "TaskSmallIcon.png", "TaskLargeIcon.png", MenuEnty.All)
    { 
      // Sorting starts from the persisted task sort settings, and only the name, type and number
      // columns are offered for sorting.
      sorting = Persistance.Instance.TasksSorting;
      sortColumns = SortColumn.Name | SortColumn.Type | SortColumn.Number;
    }


    public override string Name
    {
      get
      {
        return Resources.PanelTasksName;
      }
    }

    protected override void MenuItemNewEntry_Click(object sender, EventArgs e)
    {
      using (DialogHelper dialogHelper = new DialogHelper(ownedForm))
      {
        TaskEditForm taskEditForm = new TaskEditForm()
        {
          Task = new Task()
        };
        // The new task is written only when the dialog returns OK; on cancel nothing is stored and
        // the list is left as it was.
        if (taskEditForm.ShowDialog() == DialogResult.OK)
        {
          taskEditForm.Task.Insert();
          Bind(senseListControl);
        }
      }
    }

    protected override void MenuItemEditEntry_Click(object sender, EventArgs e)
    {
      TaskDisplayItem taskDisplayItem = senseListControl.FocusedItem as TaskDisplayItem;
      if (taskDisplayItem != null)
      {
        EditTask(taskDisplayItem.Task.Id);
        // The list is bound again whether or not the dialog was confirmed.
        Bind(senseListControl);
      }
    }

    protected override void MenuItemCopyEntry_Click(object sender, EventArgs e)
    {
      TaskDisplayItem taskDisplayItem = senseListControl.FocusedItem as TaskDisplayItem;
      if (taskDisplayItem != null)
      {
        // The copy is stored before the dialog opens, so if the edit is cancelled it must be
        // deleted again, and a cancelled copy leaves no row behind.
        Guid newTaskId = DatabaseManager.TaskCopy(taskDisplayItem.Task.Id);
        if (!EditTask(newTaskId))
        {
          Task.Delete(newTaskId);
        }
        Bind(senseListControl);
      }
    }

    protected override void MenuItemRemoveEntry_Click(object sender, EventArgs e)
    {
      // The question comes before the focused item is checked, so with no item focused the answer
      // is asked for and then nothing is deleted.
      if (SenseMessageBox.Show(Resources.DialogDeleteQuestion, Resources.DialogHeaderRemoveTask, SenseMessageBoxButtons.YesNo) == DialogResult.Yes)
      {
        TaskDisplayItem taskDisplayItem = senseListControl.FocusedItem as TaskDisplayItem;
        if (taskDisplayItem != null)
        {
          Task.Delete(taskDisplayItem.Task.Id);
          Bind(senseListControl);
        }
      }
    }

    public override void Bind(SenseListControl senseListControl)
    {      
      base.Bind(senseListControl);

      // The filter line shows the names of the chosen client and project, read from the database
      // on each bind.
      filterItem.PrimaryText = String.Format("{0}: {1}, {2}: {3}",
        Resources.ClientLabel, DatabaseManager.ClientName(Persistance.Instance.FilterForTasks.ClientFilter),
        Resources.ProjectLabel, DatabaseManager.ProjectName(Persistance.Instance.FilterForTasks.ProjectFilter));

      senseListControl.AddItem(new SensePanelDividerItem(String.Empty, Resources.TasksExplanation));

      // The Where filters below are deferred and read the filter settings when the foreach
      // enumerates them, which happens within this call. Each filter is skipped when its setting
      // is the "all" id or finished tasks are to be shown.
      IEnumerable<Task> tasks = from task in Task.Tasks select task;

      if (Persistance.Instance.FilterForTasks.ClientFilter != DatabaseManager.AllClientsId)
      {
        tasks = tasks.Where(task => task.Client == Persistance.Instance.FilterForTasks.ClientFilter);
      }

      if (Persistance.Instance.FilterForTasks.ProjectFilter != DatabaseManager.AllProjectsId)
      {
        tasks = tasks.Where(task => task.Project == Persistance.Instance.FilterForTasks.ProjectFilter);
      }

      if (!Persistance.Instance.FilterForTasks.DisplayFinishedTasks)
      {
        tasks = tasks.Where(task => task.Completed == false);
      }

      // SortFilter receives the sequence by reference, so it can replace it with a sorted one
      // before the items are added.
      SortFilter(ref tasks);
      foreach (Task task in tasks)
      {
        senseListControl.AddItem(
          new TaskDisplayItem()
          {
            Task = task
          });
      }
    }

    public override void BindFilter()
    {
      SensePanelComboItem clientFilterComboBox = new SensePanelComboItem();
      clientFilterComboBox.LabelText =  String.Format("{0}:", Resources.ClientLabel);
      clientFilterComboBox.ShowSeparator = true;
      Binder.BindCombobox(clientFilterComboBox.Items, Guid.Empty, Guid.Empty, true, false);
      clientFilterComboBox.SelectedValue = Persistance.Instance.FilterForTasks.ClientFilter;
      clientFilterComboBox.OnSelectedValueChanged += new SensePanelComboItem.SelectedValueChangedEventHandler(clientFilterComboBox_OnSelectedValueChanged);
      // If the persisted client is not in the list, SelectedIndex stays -1, so the first entry is
      // chosen and stored in the settings without serialising them.
      if (clientFilterComboBox.SelectedIndex == -1)
      {
        clientFilterComboBox.SelectedIndex = 0;
        Persistance.Instance.FilterForTasks.ClientFilter = (Guid)clientFilterComboBox.Items[0].Value;
      }

      SensePanelComboItem projectFilterComboBox = new SensePanelComboItem();
      projectFilterComboBox.LabelText = String.Format("{0}:", Resources.ProjectLabel);
      projectFilterComboBox.ShowSeparator = true;
      // The project list depends on the selected client, so it has to be built after the client
      // filter has been resolved.
      Binder.BindCombobox(projectFilterComboBox.Items, (Guid)clientFilterComboBox.SelectedValue, Guid.Empty, true, false);
      projectFilterComboBox.SelectedValue = Persistance.Instance.FilterForTasks.ProjectFilter;
      projectFilterComboBox.OnSelectedValueChanged += new SensePanelComboItem.SelectedValueChangedEventHandler(projectFilterComboBox_OnSelectedValueChanged);
      if (projectFilterComboBox.SelectedIndex == -1)
      {
        projectFilterComboBox.SelectedIndex = 0;
        Persistance.Instance.FilterForTasks.ProjectFilter = (Guid)projectFilterComboBox.Items[0].Value;
      }

      SensePanelCheckboxItem displayFinishedTasksCheckBox = new SensePanelCheckboxItem();
      displayFinishedTasksCheckBox.PrimaryText = Resources.DisplayFinishedTasks;
      displayFinishedTasksCheckBox.Status = Persistance.Instance.FilterForTasks.DisplayFinishedTasks ? ItemStatus.On : ItemStatus.Off;
      displayFinishedTasksCheckBox.OnStatusChanged += new SensePanelCheckboxItem.StatusEventHandler(displayFinishedTasksCheckBox_OnStatusChanged);
      
      BindFilter(new SenseListControl.ISenseListItem[] { clientFilterComboBox, projectFilterComboBox, displayFinishedTasksCheckBox }, Resources.TasksFilterHeader);
    }

    void displayFinishedTasksCheckBox_OnStatusChanged(object Sender, ItemStatus Status)
    {
      Persistance.Instance.FilterForTasks.DisplayFinishedTasks = Status == ItemStatus.On;
      Persistance.Instance.Serialize();
    }

    /// <summary>
    /// Changing the client rebuilds all filter controls, so the project list follows the new
    /// client; if the stored project is not listed, it falls back to the first entry.
    /// </summary>
    void clientFilterComboBox_OnSelectedValueChanged(object Sender, object Value)
    {
      Persistance.Instance.FilterForTasks.ClientFilter = (Guid)Value;
      Persistance.Instance.Serialize();
      BindFilter();
    }

    /// <summary>
    /// A project change is only stored and serialised; the filter controls are not rebuilt.
    /// </summary>
    void projectFilterComboBox_OnSelectedValueChanged(object Sender, object Value)
    {
      Persistance.Instance.FilterForTasks.ProjectFilter = (Guid)Value;
      Persistance.Instance.Serialize();
    }

    /// <summary>
    /// Loads the task by id into the edit dialog and stores it only on OK; it returns true on OK
    /// and false on cancel, which the copy handler uses to delete an unwanted copy.
    /// </summary>
    private bool EditTask(Guid taskId)
    {
      using (DialogHelper dialogHelper = new DialogHelper(ownedForm))
      {
        TaskEditForm taskEditForm = new TaskEditForm()
        {
          Task = Task.GetTask(taskId)
        };
        if (taskEditForm.ShowDialog() == DialogResult.OK)
        {
          taskEditForm.Task.Update();
          return true;
        }
      }
      return false;

    }

  }
}
