namespace SenseTimeTracker.Misc {
  using System;

  /// <summary>
  /// Marks enum members with a description, read by EnumExtension.GetValues first as a resource
  /// key, then as text.
  /// </summary>
  [AttributeUsage(AttributeTargets.All)]
  public class DescriptionAttribute : Attribute {
    private string description;

    public DescriptionAttribute(string description) {
      this.description = description;
    }

    public string Description {
      get { return description; }
      set { description = value; }
    }
  }
}
