/*
 * Draws one time card as a 50-pixel row in a display panel. The description goes in the lower
 * half, the start date at top left and the elapsed hours and minutes at top right, over a gray
 * fill when the row is selected. The brushes and fonts are created for each render and disposed at
 * its end, and the base render runs last.
 */
using System;
using System.Drawing;
using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.CommonSenseControls;

namespace SenseTimeTracker.TimeCards
{
    public class TimeCardDisplayItem : CommonSenseDisplayPanelItem
    {
        TimeCard timeCard;

        public TimeCardDisplayItem():base()
        {
            // The vertical positions in OnRender are quarters of this height.
            this.Height = 50;
        }

        public TimeCard TimeCard
        {
            get { return timeCard; }
            set { timeCard = value; }
        }

        public override void OnRender(Graphics g)
        {
            using (Brush blackBrush = new SolidBrush(Color.Black))
            {
                using (Brush grayBrush = new SolidBrush(Color.Gray))
                {
                    using (Font projectDescriptionFont = new Font("Helvetica Neue OTS", 9, FontStyle.Regular))
                    {
                        using (Font dateTimeFont = new Font("Helvetica Neue OTS", 7, FontStyle.Regular))
                        {
                            if (selected)
                                g.FillRectangle(grayBrush, ClientRectangle);

                            SizeF descriptionSize = g.MeasureString(timeCard.Description, projectDescriptionFont);
                            // Centres the description on three quarters of the row height, raised
                            // by 4 pixels.
                            g.DrawString(timeCard.Description, projectDescriptionFont, blackBrush, ClientRectangle.Left + 8, ClientRectangle.Top + ClientRectangle.Height * 3 / 4 - descriptionSize.Height / 2 - 4);

                            // Only the height of this measurement is used, so measuring the full
                            // date and time string while drawing the short date does not shift the
                            // text.
                            SizeF dateTimeSize = g.MeasureString(timeCard.StartDateTime.ToString(), dateTimeFont);
                            g.DrawString(timeCard.StartDateTime.ToShortDateString(), dateTimeFont, blackBrush, ClientRectangle.Left + 8, ClientRectangle.Top + ClientRectangle.Height / 4 - dateTimeSize.Height / 2 + 4);

                            TimeSpan spent = timeCard.FinalDateTime - timeCard.StartDateTime;
                            // Hours are not wrapped at 24. For example, a span of 1 day, 2 hours
                            // and 5 minutes gives TotalHours 26 and shows as "26:05".
                            String spentAsText = String.Format("{0}:{1:00}", (int)spent.TotalHours, spent.Minutes);
                            SizeF spentSize = g.MeasureString(spentAsText, dateTimeFont);
                            // Right-aligned 8 pixels from the right edge by subtracting the
                            // measured width, and level with the date.
                            g.DrawString(spentAsText, dateTimeFont, blackBrush, ClientRectangle.Right - 8 - spentSize.Width, ClientRectangle.Top + ClientRectangle.Height / 4 - dateTimeSize.Height / 2 + 4);
                        }
                    }
                }
            }

            base.OnRender(g);
        }
    }
}
