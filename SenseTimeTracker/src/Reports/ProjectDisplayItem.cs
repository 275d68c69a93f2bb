/*
 * Draws one project as a two-row list entry: the name in a 9-point font on the upper row, and the
 * number and type side by side in a 7-point font on the lower row, over a gray fill when the item
 * is selected. The Project property must be set before the panel renders the item.
 */
using System;
using System.Drawing;
using SenseTimeTracker.CommonSenseControls;
using SenseTimeTracker.BusinessLayer;

namespace SenseTimeTracker.Reports
{
    /// <summary>
    /// Custom control for rendering Project Name, Project Number and Project Type in Commonsense panel.
    /// </summary>
    public class ProjectDisplayItem : CommonSenseDisplayPanelItem
    {
        #region Member Variables
        /// <summary>
        /// OnRender reads this without a null check, so rendering before a project is assigned
        /// throws a NullReferenceException.
        /// </summary>
        private Project project;
        #endregion

        #region Constructor
        public ProjectDisplayItem()
        {
            // The render offsets below are fractions of this 50-pixel height, so changing it moves
            // both text rows.
            Height = 50;
        }
        #endregion

        #region Properties
        public Project Project
        {
            get { return project; }
            set { project = value; }
        }
        #endregion

        #region Overrides
        public override void OnRender(Graphics g)
        {
            // The black brush colours all text, while the gray brush only paints the selection
            // background.
            using (Brush textBrush = new SolidBrush(Color.Black))
            {
                using (Brush selectedBrush = new SolidBrush(Color.Gray))
                {
                    using (Font normalFont = new System.Drawing.Font("Helvetica Neue OTS", 9, System.Drawing.FontStyle.Regular))
                    {
                        using (Font smallFont = new System.Drawing.Font("Helvetica Neue OTS", 7, System.Drawing.FontStyle.Regular))
                        {
                            if (selected)
                            {
                                // The fill is painted first so the text drawn afterwards lies on
                                // top of it.
                                g.FillRectangle(selectedBrush, ClientRectangle);
                            }

                            SizeF nameTextSize = g.MeasureString(project.Name, normalFont);
                            // Centres the name on the line a quarter of the way down: with Height
                            // 50, integer division gives 50 / 4 = 12, so the text's midpoint sits
                            // 12 pixels below Top.
                            g.DrawString(project.Name, normalFont, textBrush, ClientRectangle.Left + 8, ClientRectangle.Top + ClientRectangle.Height / 4 - nameTextSize.Height / 2);

                            SizeF numberTextSize = g.MeasureString(project.Number, smallFont);
                            // Centres the number on the three-quarter line: 50 * 3 / 4 = 150 / 4 =
                            // 37 pixels below Top.
                            g.DrawString(project.Number, smallFont, textBrush, ClientRectangle.Left + 8, ClientRectangle.Top + (ClientRectangle.Height * 3 / 4) - numberTextSize.Height / 2);

                            // The type starts at half the width and reuses the number's measured
                            // height, so both small strings are drawn at the same vertical
                            // position.
                            g.DrawString(project.Type, smallFont, textBrush, ClientRectangle.Width / 2, ClientRectangle.Top + (ClientRectangle.Height * 3 / 4) - numberTextSize.Height / 2);
                        }

                    }
                }
            }
            // The base render runs only after the custom drawing is finished.
            base.OnRender(g);
        }
        #endregion
    }
}
