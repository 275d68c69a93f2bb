using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace DaldaLix
{
    /// <summary>
    /// http://social.msdn.microsoft.com/Forums/en/vscsharpce/thread/65cc9535-d45f-4b93-bc25-4320f3bb841e
    /// </summary>
    internal sealed class GradientFill
    {
        public enum FillDirection
        {
            /// <summary>
            /// The enum values are the native GradientFill mode constants, so a cast to uint passes
            /// them through unchanged.
            /// </summary>
            LeftToRight = Win32Helper.GRADIENT_FILL_RECT_H,
            TopToBottom = Win32Helper.GRADIENT_FILL_RECT_V,
        }
        /// <summary>
        /// Fill rectangle in WinCE device with specified gradient color
        /// </summary>
        /// <param name="gr"> Graphic object, normally is the PictureBox.CreateGraphics() or Form.CreateGraphics(), Panel.CreateGraphics()...</param>
        /// <param name="rc"> Defines the rect used for filling</param>
        /// <param name="startColor">The start color, draw from Left to Right, or Top to Bottom</param>
        /// <param name="endColor">The end color, the tail of gradient color</param>
        /// <param name="fillDir">The gradient fill direction, left to right, or top to bottom</param>
        /// <returns></returns>
        public static bool Fill(
            Graphics gr,
            Rectangle rc,
            Color startColor,
            Color endColor,
            FillDirection fillDir)
        {
            IntPtr hdc = gr.GetHdc();

            // 0xff makes both colours fully opaque. The inner call's result is handed on.
            bool result = Fill(hdc, rc, startColor, endColor, 0xff, fillDir);

            gr.ReleaseHdc(hdc);
            return result;
        }

        /// <summary>
        /// Fill rectangle in WinCE device with specified gradient color
        /// </summary>
        /// <param name="hdc">GDI device context</param>
        /// <param name="rc"> Defines the rect used for filling</param>
        /// <param name="startColor"> The start color, draw from Left to Right, or Top to Bottom</param>
        /// <param name="endColor">The end color, the tail of gradient color</param>
        /// <param name="alpha">The alpha value of both colors</param>
        /// <param name="fillDir">The gradient fill direction, left to right, or top to bottom</param>
        public static bool Fill(
            IntPtr hdc,
            Rectangle rc,
            Color startColor,
            Color endColor,
            UInt16 alpha,
            FillDirection fillDir)
        {
            Win32Helper.TRIVERTEX[] tvcArray = new Win32Helper.TRIVERTEX[2];

            // Vertex 0 sits at the top-left corner with the start colour, and vertex 1 sits at the
            // bottom-right corner with the end colour. The gradient rectangle refers to them by
            // index.
            tvcArray[0] = new Win32Helper.TRIVERTEX(rc.X, rc.Y,
                startColor, alpha);
            tvcArray[1] = new Win32Helper.TRIVERTEX(rc.Right, rc.Bottom,
                endColor, alpha);


            Win32Helper.GRADIENT_RECT[] gt = new Win32Helper.GRADIENT_RECT[1];
            // Indices 0 and 1 refer to the two entries of tvcArray. Both must stay within that
            // array.
            gt[0] = new Win32Helper.GRADIENT_RECT(0, 1);
            // fill the current rect in gdi device 
            bool result = Win32Helper.GradientFill(hdc,
                tvcArray, (uint)tvcArray.Length, gt, (uint)gt.Length,
                 (uint)fillDir);

            // GetLastWin32Error is only meaningful here because the import sets SetLastError. The
            // assert is compiled in debug builds only.
            System.Diagnostics.Debug.Assert(result, String.Format("GradientFill failed: {0}", Marshal.GetLastWin32Error()));

            return result;
        }
    }
}
