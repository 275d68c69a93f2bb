/*
 * Shows an update screen. On load it starts an asynchronous web request for a release page, and
 * the callback extracts a version number, compares its major and minor parts with the executing
 * assembly's version and stores a status message in newVersionText. The callback then has the UI
 * thread run Invalidate, and OnPaint draws the logo, the installed version and that message. The
 * background is painted only once, so OnPaint saves a strip of the form on the first paint and
 * draws it back on later paints to clear the old message. A click anywhere closes the form.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Runtime.InteropServices;
using StedySoft.SenseSDK;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using SenseTimeTracker.Properties;

namespace SenseTimeTracker.Main
{
    /// <summary>
    /// Update screen: it draws the logo and the installed version, then replaces a status line once
    /// a background check for a newer release has finished.
    /// </summary>
    public class UpdateForm : ITranslucentForm
    {
	private bool firstdraw = true;

        /// <summary>
        /// Holds the form's pixels under the status line. It stays null until the first paint fills
        /// it, and after that it is only redrawn.
        /// </summary>
        private Bitmap bitmap;
        /// <summary>
        /// Points at Invalidate so the worker thread can pass it to Invoke.
        /// </summary>
        private UpdateFormDelegate updateForm;
        private Label testLabel;
        private Bitmap logo;
        private String newVersionText;
        public delegate void UpdateFormDelegate();

        [DllImport("Coredll.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("coredll")]
        internal static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("coredll")]
        static extern bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest,
            int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc,int nYSrc, int dwRop);

        /// <summary>
        /// The pending text is what the first paint shows. The request is started without waiting,
        /// so the form appears at once and the answer arrives in ResponseCallback.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            logo = new Bitmap(assembly.GetManifestResourceStream("SenseTimeTracker.Resources.Logo.bmp"));
            
            newVersionText = Resources.CheckingNewVersionPending;

            updateForm = new UpdateFormDelegate(Invalidate);

            Uri uri = new Uri("http://updates.example/releases");
            WebRequest request = WebRequest.Create(uri);
            request.BeginGetResponse(new AsyncCallback(ResponseCallback), request);
        }
        
        /// <summary>
        /// Runs on the thread that completes the request, not on the UI thread. Any exception, from
        /// the network or from parsing the page, ends up as the error message.
        /// </summary>
        private void ResponseCallback(IAsyncResult asynchronousResult)
        {
            HttpWebResponse httpWebResponse = null;
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)asynchronousResult.AsyncState;
                httpWebResponse = (HttpWebResponse)httpWebRequest.EndGetResponse(asynchronousResult);
                Stream streamResponse = httpWebResponse.GetResponseStream();
                StreamReader streamRead = new StreamReader(streamResponse);
                
                string readStream = streamRead.ReadToEnd();

                // Narrows the page to the text of the first link after the "Recommended Download"
                // marker, then takes what follows the first "V" up to the next space. Example:
                // link text "App V1.4 beta" gives "1.4 beta", then "1.4". A missing marker usually
                // makes Substring throw, which the catch turns into the error text.
                readStream = readStream.Substring(readStream.IndexOf("Recommended Download"));
                readStream = readStream.Substring(readStream.IndexOf("<div"));
                readStream = readStream.Substring(readStream.IndexOf("<a"));
                readStream = readStream.Substring(readStream.IndexOf(">") + 1);
                readStream = readStream.Substring(0, readStream.IndexOf("</a>"));
                readStream = readStream.Substring(readStream.IndexOf("V") + 1);
                readStream = readStream.Substring(0, readStream.IndexOf(" ")).Trim();

                // Only the first two parts are used. A value with no dot makes version[1] throw,
                // which is caught below.
                string[] version = readStream.Split('.');

                int releaseMajor = int.Parse(version[0]);
                int releaseMinor = int.Parse(version[1]);

                Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;

                // Build and revision are ignored. Example: installed 1.3 and release 1.4 gives
                // "new version available"; installed 2.0 and release 1.9 gives "up to date".
                if (currentVersion.Major < releaseMajor || (currentVersion.Major == releaseMajor && currentVersion.Minor < releaseMinor))
                {

                    newVersionText = String.Format("{0}\r{1}: {2}", Resources.CheckingNewVersionAvailable, Resources.AssemblyVersion, readStream);
                }
                else
                {
                    newVersionText = Resources.CheckingNewVersionUpToDate;
                }
            }
            catch
            {
                newVersionText = Resources.CheckingNewVersionError;
            }
            finally
            {
                // Closing the response also closes its stream, on every path.
                if (httpWebResponse != null)
                    httpWebResponse.Close();
            }

            // Invoke blocks this worker thread until the UI thread has run Invalidate. A form that
            // was closed before the answer came has nothing left to repaint.
            if (InvokeRequired)
            {
                try
                {
                    Invoke(updateForm);
                }
                catch (InvalidOperationException)
                {
                }
            }
            else
            {
                Invalidate();
            }
        }

        /// <summary>
        /// Only the first background paint is allowed through. Later invalidations keep the old
        /// pixels, which is why OnPaint restores a saved strip before drawing new text.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (firstdraw)
	    {
                base.OnPaintBackground(e);
                firstdraw = false;
            }
        }

        protected override void OnClick(EventArgs e)
        {
            Close();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            ImageAttributes attr = new ImageAttributes();
            attr.SetColorKey(Color.Magenta, Color.Magenta);

            // The logo is centred horizontally with its top at y 200. Example: Width 480 and a
            // logo 300 wide gives x = 90.
            Rectangle rectangle = new Rectangle((Width - logo.Width) / 2, 200, logo.Width, logo.Height);
            e.Graphics.DrawImage(logo, rectangle, 0, 0, logo.Width, logo.Height, GraphicsUnit.Pixel, attr);

            using (Brush solidWhite = new SolidBrush(Color.White))
            using (Font fontHeader = new System.Drawing.Font("HelveticaNeue LT 35 Thin", 7f, FontStyle.Regular))
            using (Font fontNormal = new System.Drawing.Font("HelveticaNeue LT 35 Thin", 6f, FontStyle.Regular))
            {
                String versionText = String.Format("{0}: {1}", Resources.AssemblyVersion, Assembly.GetExecutingAssembly().GetName().Version);
                SizeF versionSize = e.Graphics.MeasureString(versionText, fontNormal);
                e.Graphics.DrawString(versionText, fontNormal, solidWhite, rectangle.Right - versionSize.Width, rectangle.Bottom + 2);

                SizeF sizeNewVersion = e.Graphics.MeasureString(newVersionText, fontHeader);

                // On the first paint the strip is copied from the form's device context. It is as
                // wide as the form and 30 pixels tall, and starts 20 pixels below the version
                // line. The copy is taken before the status text is drawn at the same spot, so it
                // holds only background.
                if (bitmap == null)
                {
                    IntPtr formHDC = GetDC(this.Handle);

                    bitmap = new Bitmap(Width, 30);
                    Graphics g = Graphics.FromImage(bitmap);
                    IntPtr bitmapHDC = g.GetHdc();

                    BitBlt(bitmapHDC, 0, 0, bitmap.Width, bitmap.Height, formHDC, 0, rectangle.Bottom + (int)versionSize.Height + 20, 13369376);
                    ReleaseDC(this.Handle, formHDC);

                    g.ReleaseHdc(bitmapHDC);
                    g.Dispose();
                }
                else
                {
                    // On later paints the saved strip covers the previous message before the new
                    // one is drawn over it.
                    e.Graphics.DrawImage(bitmap, 0, rectangle.Bottom + (int)versionSize.Height + 20);
                }

                // The message is centred horizontally and sits at the same y as the saved strip.
                e.Graphics.DrawString(newVersionText, fontHeader, solidWhite, (Width - sizeNewVersion.Width) / 2, rectangle.Bottom + versionSize.Height + 20);
            }
        }
    }
}
