/*
 * Draws a fixed-height panel row with four labelled time totals: total, required, estimated and
 * overtime. The label texts are read from resources once, in the constructor. Callers set the four
 * TimeSpan properties. OnRender then draws each total as decimal hours, with labels flush left and
 * values flush right, and shows a negative overtime in red.
 */
using System;
using System.Drawing;
using System.Data.SqlServerCe;
using SenseTimeTracker.Misc;
using SenseTimeTracker.CommonSenseControls;
using SenseTimeTracker.Properties;

namespace SenseTimeTracker.Reports
{
    public class MonthlyProjectTotalReportDisplayItem : CommonSenseDisplayPanelItem
    {
#region Private Data

        /// <summary>
        /// Resource label text with a trailing colon added, built once in the constructor so that
        /// rendering only has to measure and draw it.
        /// </summary>
        private string frameTotalLabel;
        private string frameRequiredLabel;
        private string frameEstimatedLabel;
        private string frameOvertimeLabel;
        /// <summary>
        /// These are the totals that OnRender shows. They default to zero and render as 0.00 until
        /// set.
        /// </summary>
        private TimeSpan frameTotal;
        private TimeSpan frameRequired;
        private TimeSpan frameEstimated;
        private TimeSpan frameOvertime;

#endregion

#region Constructor


        public MonthlyProjectTotalReportDisplayItem() : base()
        {
            // The four rows share this height. OnRender centres them at one, three, five and seven
            // eighths of the client height.
            Height = 100;

            frameTotalLabel = string.Format("{0}:", Resources.ReportTotalLabel);
            frameRequiredLabel = string.Format("{0}:", Resources.ReportRequiredLabel);
            frameEstimatedLabel = string.Format("{0}:", Resources.ReportEstimatedLabel);
            frameOvertimeLabel = string.Format("{0}:", Resources.ReportOvertimeLabel);
        }

#endregion

#region Properties

        public TimeSpan FrameTotal
        {
            get { return frameTotal; }
            set { frameTotal = value; }
        }

        public TimeSpan FrameRequired
        {
            get { return frameRequired; }
            set { frameRequired = value; }
        }

        public TimeSpan FrameEstimated
        {
            get { return frameEstimated; }
            set { frameEstimated = value; }
        }

        public TimeSpan FrameOvertime
        {
            get { return frameOvertime; }
            set { frameOvertime = value; }
        }

#endregion

#region Methods

        /// <summary>
        /// Each row measures its text so the label starts 8 pixels from the left edge and the value
        /// ends 8 pixels from the right edge, both centred vertically on the row line. With a
        /// 100-pixel client area the row centres fall near 12, 37, 62 and 87.
        /// </summary>
        public override void OnRender(Graphics g)
        {
            using (Brush blackBrush = new SolidBrush(Color.Black))
            using (Brush redBrush = new SolidBrush(Color.Red))
            using (Font myFont = new Font("Helvetica Neue OTS", 9, FontStyle.Regular))
            {
                SizeF size = g.MeasureString(frameTotalLabel, myFont);
                g.DrawString(frameTotalLabel, myFont, blackBrush, ClientRectangle.Left + 8, ClientRectangle.Top + ClientRectangle.Height / 8 - size.Height / 2);
                // TotalHours with the format 0.00 turns 7 hours 30 minutes into 7.50.
                string value = frameTotal.TotalHours.ToString("0.00");
                size = g.MeasureString(value, myFont);
                g.DrawString(value, myFont, blackBrush, ClientRectangle.Right - 8 - size.Width, ClientRectangle.Top + ClientRectangle.Height / 8 - size.Height / 2);

                SizeF size2 = g.MeasureString(frameRequiredLabel, myFont);
                g.DrawString(frameRequiredLabel, myFont, blackBrush, ClientRectangle.Left + 8, ClientRectangle.Top + ClientRectangle.Height * 3 / 8 - size2.Height / 2);
                string value2 = frameRequired.TotalHours.ToString("0.00");
                size2 = g.MeasureString(value2, myFont);
                g.DrawString(value2, myFont, blackBrush, ClientRectangle.Right - 8 - size2.Width, ClientRectangle.Top + ClientRectangle.Height * 3 / 8 - size2.Height / 2);

                SizeF size3 = g.MeasureString(frameEstimatedLabel, myFont);
                g.DrawString(frameEstimatedLabel, myFont, blackBrush, ClientRectangle.Left + 8, ClientRectangle.Top + ClientRectangle.Height * 5 / 8 - size3.Height / 2);
                string value3 = frameEstimated.TotalHours.ToString("0.00");
                size3 = g.MeasureString(value3, myFont);
                g.DrawString(value3, myFont, blackBrush, ClientRectangle.Right - 8 - size3.Width, ClientRectangle.Top + ClientRectangle.Height * 5 / 8 - size3.Height / 2);

                SizeF size4 = g.MeasureString(frameOvertimeLabel, myFont);
                g.DrawString(frameOvertimeLabel, myFont, blackBrush, ClientRectangle.Left + 8, ClientRectangle.Top + ClientRectangle.Height * 7 / 8 - size4.Height / 2);
                string value4 = frameOvertime.TotalHours.ToString("0.00");
                size4 = g.MeasureString(value4, myFont);
                // Only the overtime value changes colour: below zero hours it is drawn in red, at
                // zero or above in black.
                g.DrawString(value4, myFont, frameOvertime.TotalHours >= 0 ? blackBrush : redBrush, ClientRectangle.Right - 8 - size4.Width, ClientRectangle.Top + ClientRectangle.Height * 7 / 8 - size4.Height / 2);

            }

            // The base rendering runs after the text has been drawn, once the brushes and font
            // have been disposed.
            base.OnRender(g);
        }
#endregion

    }
}
