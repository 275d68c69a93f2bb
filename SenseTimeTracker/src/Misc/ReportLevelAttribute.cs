/*
 * Attribute carrying an integer menu level, which EnumExtension.Level reads and treats as 0 when
 * absent.
 */
namespace SenseTimeTracker.Misc {
  using System;

  [AttributeUsage(AttributeTargets.All)]
  public class ReportLevelAttribute : Attribute {
    private int menuLevel;

    public ReportLevelAttribute(int menuLevel) {
      this.menuLevel = menuLevel;
    }

    public int MenuLevel {
      get { return menuLevel; }
      set { menuLevel = value; }
    }
  }
}
