/*
 * Starts the application by running the main tracker form's message loop.
 */
using System;
using System.Windows.Forms;
using SenseTimeTracker.Main;

namespace SenseTimeTracker
{
    internal static class Program
    {
        [MTAThread]
        private static void Main(string[] args)
        {
            Application.Run(new SenseTimeTrackerForm());
        }
    }
}
