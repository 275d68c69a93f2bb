using System.Drawing;
using StedySoft.SenseSDK;
using SenseTimeTracker.BusinessLayer;
using SenseTimeTracker.CommonSenseControls;

namespace SenseTimeTracker.Categories
{
    /// <summary>
    /// Represents an item in the category List Control
    /// </summary>
    public class CategoryDisplayItem : CommonSenseDisplayPanelItem
    {
        private Category category;

        public CategoryDisplayItem()
        {
            // Single-line item; the name is centred vertically in the 50-pixel height.
            this.Height = 50;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the Category of this item
        /// </summary>
        public Category Category
        {
            get { return category; }
            set { category = value; }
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
                    using (Font font1 = new Font("Helvetica Neue OTS", 9, FontStyle.Regular))
                    {
                        // The highlight is drawn first so the name is painted over it.
                        if (selected)
                        {
                            g.FillRectangle(selectedTextBrush, this.ClientRectangle);
                        }
                        // Assumes Category is set before the item is rendered; a null category
                        // throws here.
                        SizeF sf2 = g.MeasureString(category.Name, font1);
                        // Centres the text: top plus half the height minus half the measured text
                        // height.
                        g.DrawString(category.Name, font1, unselectedTextBrush, this.ClientRectangle.Left + 8, this.ClientRectangle.Top + (this.ClientRectangle.Height / 2) - (sf2.Height / 2));
                    }
                }
            }
            base.OnRender(g);
        }
    }
}
