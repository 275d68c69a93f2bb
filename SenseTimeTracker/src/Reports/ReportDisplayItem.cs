/*
 * Draws one row of the reports list: the project name on the left and its total time in hours on
 * the right, both centred vertically, over a grey fill when the row is selected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SenseTimeTracker.CommonSenseControls;

namespace SenseTimeTracker.Reports
{
    /// <summary>
    /// Cell used to display info in the ReportsScreen
    /// </summary>
    public class ReportDisplayItem : CommonSenseDisplayPanelItem
    {
        private Guid projectId = Guid.Empty;
        private string projectName = string.Empty;
        private TimeSpan projectTotalTime = TimeSpan.FromSeconds(0);

        /// <summary>
        /// Every row is created 50 units tall; the vertical centring in OnRender works from this
        /// height.
        /// </summary>
        public ReportDisplayItem()
        {
            Height = 50;
        }

        public Guid ProjectId
        {
            get { return projectId; }
            set { projectId = value; }
        }

        public string ProjectName
        {
            get { return projectName; }
            set { projectName = value; }
        }

        public TimeSpan ProjectTotalTime
        {
            get { return projectTotalTime; }
            set { projectTotalTime = value; }
        }

        public override void OnRender(Graphics g)
        {
            using (Brush brush = new SolidBrush(Color.Black))
            using (Brush selectedBrush = new SolidBrush(Color.Gray))
            using (Font f = new Font("Helvetica Neue OTS", 9, FontStyle.Regular))
            {

                if (selected)
                {
                    g.FillRectangle(selectedBrush, ClientRectangle);
                }

                SizeF stringSize = g.MeasureString(projectName, f);
                // The y position centres the text as top + half the row height - half the text
                // height; a 50-high row with 14-high text puts it 18 below the top.
                g.DrawString(projectName, f, brush, ClientRectangle.Left + 8,
                            ClientRectangle.Top + (ClientRectangle.Height * 0.5f) - (stringSize.Height * 0.5f));
                // Hours are shown as a decimal with two places: 1 h 30 min gives TotalHours 1.5
                // and the text 1.50.
                string totalTime = projectTotalTime.TotalHours.ToString("0.00");
                SizeF totalTimeSize = g.MeasureString(totalTime, f);
                // Right-aligned by subtracting the measured width, keeping the same 8-unit margin
                // the name has on the left.
                g.DrawString(totalTime, f, brush, ClientRectangle.Right - 8 - totalTimeSize.Width,
                                                ClientRectangle.Top + (ClientRectangle.Height * 0.5f) - (totalTimeSize.Height * 0.5f));
            }

            // The base rendering runs after the item's own drawing.
            base.OnRender(g);
        }
    }
}
