/*
 * Menu item types that carry extra state: a context-sensitive flag that starts as true, and the
 * report type a menu entry stands for.
 */
using System.Windows.Forms;

namespace SenseTimeTracker.Main
{
  public class CommonMenuItem : MenuItem
  {
    private bool contextSensitive = true;
    public bool ContextSensitive { get { return contextSensitive; } set { contextSensitive = value; } }
  }

  public class ReportTypeMenuItem : MenuItem
  {
    private SenseTimeTracker.Misc.ReportType reportType;

    public SenseTimeTracker.Misc.ReportType ReportType
    {
      get { return reportType; }
      set { reportType = value; }
    }

  }
    

}
