/*
 * Bit flags for the menu entries of a panel; All (31) combines all five.
 */
using System;

namespace SenseTimeTracker.Main
{
  [Flags]
  public enum MenuEnty
  {
    New = 1, 
    Edit = 2,
    Remove = 4, 
    Copy = 8, 
    Duplicate = 16, 
    All = 31
  }
}
