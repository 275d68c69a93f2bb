/*
 * Draws one user row, 50 pixels high, showing only the user name; UserId is carried along but
 * never drawn.
 */
using System.Drawing;
using SenseTimeTracker.CommonSenseControls;

namespace SenseTimeTracker.Users
{
    public class UserDisplayItem : CommonSenseDisplayPanelItem
    {
        public UserDisplayItem()
        {
            Height = 50;
        }

        private System.Guid userId = System.Guid.Empty;

        public System.Guid UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        private string userName = string.Empty;

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }
        

        #region Implementation of ISenseListItem

        public override void OnRender(Graphics g)
        {
            using (Brush textBrush = new SolidBrush(Color.Black))
            {
                using (Brush secondaryTextBrush = new SolidBrush(Color.Gray))
                {
                    using (Font small = new Font("Helvetica Neue OTS", 9, FontStyle.Regular))
                    {
                        // The selected field comes from the base class; a selected row gets a gray
                        // background, filled before the text so the text stays on top.
                        if (selected)
                        {
                            g.FillRectangle(secondaryTextBrush, ClientRectangle);
                        }

                        SizeF sizeUserName = g.MeasureString(userName, small);

                        // The name is drawn 8 pixels from the left and centred vertically: for a
                        // row 50 high and a text 14 high, its top sits 18 pixels below the row
                        // top.
                        g.DrawString(userName, small, textBrush,
                                     ClientRectangle.Left + 8,
                                     ClientRectangle.Top + (ClientRectangle.Height - sizeUserName.Height) / 2);
                    }
                }
            }

            base.OnRender(g);
        }

        #endregion
    }
}
