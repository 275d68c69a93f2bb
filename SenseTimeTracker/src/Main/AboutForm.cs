using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows.Forms;
using SenseTimeTracker.Properties;
using StedySoft.SenseSDK;
using SenseTimeTracker.Misc;


namespace SenseTimeTracker.Main
{
    public class AboutForm : ITranslucentForm
    {
        const char copyChar = (char)169;
        Bitmap logo;
        Icon icon;
        String copyrightInfo = "Copyright " + copyChar + "2010 EvreRia";

        public AboutForm()
            : base()
        {
            Dock = DockStyle.Fill;
            WindowState = FormWindowState.Maximized;
            ControlBox = false;

            Assembly assembly = Assembly.GetExecutingAssembly();
            // Manifest resource names are the default namespace, then the folder, then the file
            // name, joined by dots. They must match the embedded resource exactly.
            logo = new Bitmap(assembly.GetManifestResourceStream("SenseTimeTracker.Resources.Logo.bmp"));
            // Loads the icon at 128x128, matching where OnPaint draws it.
            icon = new Icon(assembly.GetManifestResourceStream("SenseTimeTracker.Resources.TimeTrackerIcon.ico"), 128, 128);
        }

        protected override void Dispose(bool disposing)
        {
            // The bitmap and icon are released only on an explicit dispose. When disposing is
            // false, the base class alone runs.
            if (disposing)
            {
                logo.Dispose();
                icon.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Any tap on the form closes it.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            Close();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            ImageAttributes attrs = new ImageAttributes();
            // Magenta pixels in the logo are made transparent.
            attrs.SetColorKey(Color.Magenta, Color.Magenta);
            // Logo is centred horizontally at a fixed top of 300 pixels; the version text is
            // aligned to its right edge just below.
            Rectangle rect = new Rectangle((Width - logo.Width) / 2, 300, logo.Width, logo.Height);
            e.Graphics.DrawImage(logo, rect, 0, 0, logo.Width, logo.Height, GraphicsUnit.Pixel, attrs);
            // The icon sits at a fixed point and does not move with the form width, unlike the
            // logo, which is centred.
            e.Graphics.DrawIcon(icon, 120, 150);

            using (Brush brush = new SolidBrush(Color.White))
            {
                using (Font fontCopy = new Font("HelveticaNeue LT 35 Thin", 7f, FontStyle.Regular))
                {
                    using (Font fontVersion = new Font("HelveticaNeue LT 35 Thin", 6f, FontStyle.Regular))
                    {
                        // Builds the text as the resource label, a colon, and the four-part
                        // assembly version.
                        String versionText = String.Format("{0}: {1}", Resources.AssemblyVersion, Assembly.GetExecutingAssembly().GetName().Version);
                        SizeF versionSize = e.Graphics.MeasureString(versionText, fontVersion);
                        // The x position is the logo's right edge minus the measured text width,
                        // so the text ends flush with the logo. It starts 2 pixels below the logo.
                        e.Graphics.DrawString(versionText, fontVersion, brush, rect.Right - versionSize.Width, rect.Bottom + 2);
                        SizeF copySize = e.Graphics.MeasureString(copyrightInfo, fontCopy);
                        // The text is centred on both axes by taking half of the form size minus
                        // the measured size. For example, a form 480 wide and text 200 wide give x
                        // = 140.
                        e.Graphics.DrawString(copyrightInfo, fontCopy, brush, (Width - copySize.Width) / 2, (Height - copySize.Height) / 2);
                    }
                }
            }
        }
    }
}
