/*
 * Draws one task row in a list. The task name goes on the upper line, followed by the task's
 * Location when TerpExportLocation is set. The task number goes on the lower line in a smaller
 * font. A selected row first gets a gray background, and the base item's rendering runs last.
 */
using System.Drawing;
using StedySoft.SenseSDK;
using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.CommonSenseControls;

namespace SenseTimeTracker.Tasks
{
    /// <summary>
    /// Represents an item in the task List Control
    /// </summary>
    public class TaskDisplayItem : CommonSenseDisplayPanelItem
    {
        private Task task;

        public TaskDisplayItem()
        {
            // With a height of 50, integer division puts the two text lines around y = Top + 12
            // and Top + 37.
            this.Height = 50;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the Task of this item
        /// </summary>
        public Task Task
        {
            get { return task; }
            set { task = value; }
        }

        #endregion

        /// <summary>
        /// Is called when item is to be redrawn
        /// </summary>
        /// <param name="g">The Graphics to draw on</param>
        public override void OnRender(Graphics g)
        {
            using (Brush unselectedTextBrush = new SolidBrush(Color.Black))
            {
                using (Brush selectedTextBrush = new SolidBrush(Color.Gray))
                {
                    // Fonts and brushes are created and disposed on every render call.
                    using (Font baseFont = new Font("Helvetica Neue OTS", 9, FontStyle.Regular))
                    {
                        using (Font secondaryFont = new Font("Helvetica Neue OTS", 7, FontStyle.Regular))
                        {
                            // The fill comes before the text, so the text is drawn over the
                            // selection background.
                            if (selected)
                            {
                                g.FillRectangle(selectedTextBrush, this.ClientRectangle);
                            }
                            string primaryString = this.task.Name;
                            // Location is appended with a single space only for tasks flagged for
                            // location export.
                            if (this.task.TerpExportLocation)
                            {
                                primaryString = primaryString + " " + this.task.Location;
                            }
                            SizeF sf2 = g.MeasureString(primaryString, baseFont);
                            // The string is vertically centered on the upper quarter line by
                            // subtracting half its measured height.
                            g.DrawString(primaryString, baseFont, unselectedTextBrush, this.ClientRectangle.Left + 8, this.ClientRectangle.Top + (this.ClientRectangle.Height / 4) - (sf2.Height / 2));
                            SizeF sf1 = g.MeasureString(this.task.Number, secondaryFont);
                            // The number is centered the same way on the three-quarter line, using
                            // the smaller font's measured height.
                            g.DrawString(this.task.Number, secondaryFont, unselectedTextBrush, this.ClientRectangle.Left + 8, this.ClientRectangle.Top + ((this.ClientRectangle.Height * 3) / 4) - (sf1.Height / 2));
                        }
                    }
                }
            }
            // Runs after the item's own drawing, so anything the base class draws lands on top of
            // it.
            base.OnRender(g);
        }
    }
}
