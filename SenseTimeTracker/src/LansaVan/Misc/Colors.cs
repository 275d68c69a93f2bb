/*
 * Holds three task colours, for finished, overbooked and active tasks, as XML-serializable
 * properties named by their XmlElement attributes; each starts at a default (dark green, salmon,
 * white) that a deserialized value replaces.
 */
using System.Drawing;
using System.Xml.Serialization;
using SenseTimeTracker.Misc;

namespace LansaVan.Misc
{
    public class Colors
    {
        private TheColor colorFinishedTasks = new TheColor(System.Drawing.Color.DarkGreen);
        private TheColor colorOverbookedTasks = new TheColor(System.Drawing.Color.Salmon);
        private TheColor colorActiveTasks = new TheColor(System.Drawing.Color.White);

        [XmlElement("FinishedTask")]
        public TheColor FinishedTasks
        {
            get => colorFinishedTasks;
            set => colorFinishedTasks = value;
        }

        [XmlElement("OverbookedTask")]
        public TheColor OverbookedTasks
        {
            get => colorOverbookedTasks;
            set => colorOverbookedTasks = value;
        }

        [XmlElement("ActiveTask")]
        public TheColor ActiveTasks
        {
            get => colorActiveTasks;
            set => colorActiveTasks= value;
        }
    }
}
