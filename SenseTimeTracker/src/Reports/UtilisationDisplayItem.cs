/*
 * Draws a 50-high report row that compares a current utilisation figure with its limit. OnRender
 * writes the label at the left of the upper half. In the lower half it writes the current value,
 * right-aligned at three quarters of the width, and the limit, right-aligned at the right edge,
 * both with two decimals. The base item's rendering runs after this text.
 */
using System.Drawing;

using SenseTimeTracker.CommonSenseControls;

namespace SenseTimeTracker.Reports
{

  public class UtilisationDisplayItem : CommonSenseDisplayPanelItem
  {
    public UtilisationDisplayItem()
    {
      Height = 50;
    }

    private string label;
    public string Label
    {
      get { return label; }
      set { label = value; }
    }

    private float utilisationLimit;
    public float UtilisationLimit
    {
      get { return utilisationLimit; }
      set { utilisationLimit = value; }
    }

    private float utilisationCurrent;
    public float UtilisationCurrent
    {
      get { return utilisationCurrent; }
      set { utilisationCurrent = value; }
    }

    public override void OnRender(Graphics g)
    {
      using (Brush brush = new SolidBrush(Color.Black))
      using (Brush brushRed = new SolidBrush(Color.Red))
      using (Font fontLabel = new Font("Helvetica Neue OTS", 9, FontStyle.Regular))
      using (Font font = new Font("Helvetica Neue OTS", 7, FontStyle.Regular))
      {
        var sizeLabel = g.MeasureString(label, fontLabel);
        g.DrawString(label, fontLabel, brush,
          ClientRectangle.Left + 8,
          ClientRectangle.Top + ClientRectangle.Height / 4 - sizeLabel.Height / 2 + 4);

        string currentValue = string.Format("{0:0.00}", utilisationCurrent);
        var sizeCurrentValue = g.MeasureString(currentValue, font);
        // The current value turns red only when it is strictly above the limit: with a limit of
        // 8.00, a value of 8.00 stays black and 8.25 is red.
        g.DrawString(currentValue, font, utilisationCurrent <= utilisationLimit ? brush : brushRed,
          ClientRectangle.Left + ClientRectangle.Width * 3 / 4 - sizeCurrentValue.Width - 8,
          ClientRectangle.Top + ClientRectangle.Height * 3 / 4 - sizeLabel.Height / 2 - 4);

        string currentLimit = string.Format("{0:0.00}", utilisationLimit);
        var sizeLimit = g.MeasureString(currentLimit, font);
        g.DrawString(currentLimit, font, brush,
          ClientRectangle.Right - 8 - sizeLimit.Width,
          ClientRectangle.Top + ClientRectangle.Height * 3 / 4 -
          sizeLabel.Height / 2 - 4);
      }

      base.OnRender(g);
    }
  }
}
