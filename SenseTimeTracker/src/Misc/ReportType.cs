/*
 * Enumerations for sorting lists and choosing reports, each value tagged with a Description
 * string. SortColumn values are powers of two, so several combine into one mask: Name | Type |
 * Number gives 7.
 */
using System;
using System.ComponentModel;

namespace SenseTimeTracker.Misc
{
  [Flags]
  public enum SortColumn
  {
    [Description("SortColumnName")]
    Name = 1,
    [Description("SortColumnType")]
    Type = 2,
    [Description("SortColumnNumber")]
    Number = 4,
    [Description("SortColumnDate")]
    Date = 8,
    [Description("SortColumnDescription")]
    Description = 16,
    [Description("SortColumnDuration")]
    Duration = 32,
    [Description("SortColumnEstimate")]
    Estimate = 64
  }

  /// <summary>
  /// SortOrder is not a flag set, so a value holds exactly one of its three orders.
  /// </summary>
  public enum SortOrder
  {
    [Description("SortOrderAscending")]
    Ascending = 0,
    [Description("SortOrderDescending")]
    Descending = 1,
    [Description("SortOrderUnsorted")]
    Unsorted = 2
  }

  /// <summary>
  /// ReportLevel is 0 for the total, project and utilisation reports and 1 for the three
  /// utilisation breakdowns by client, project and task.
  /// </summary>
  public enum ReportType
  {
    [ReportLevel(0)]
    [Description("ReportTypeTotal")]
    Total = 0,
    [ReportLevel(0)]
    [Description("ReportTypeProjectRelated")]
    Project = 1,
    [ReportLevel(0)]
    [Description("ReportTypeUtilisation")]
    Utilisation = 2,
    [ReportLevel(1)]
    [Description("ReportTypeUtilisationByClient")]
    UtilisationByClient = 3,
    [ReportLevel(1)]
    [Description("ReportTypeUtilisationByProject")]
    UtilisationByProject = 4,
    [ReportLevel(1)]
    [Description("ReportTypeUtilisationByTask")]
    UtilisationByTask = 5
  }

}
