using System;

namespace SenseTimeTracker.BusinessLayer
{
  /// <summary>
  /// Defines all sortable data values (sortable columns displayed in control)
  /// </summary>
  public interface IColumnSortable
  {
    string Name { get; }
    string Type { get; }
    string Number { get; }
    DateTime Date { get; }
    string Description { get; }
    TimeSpan Duration { get; }
  }
}
