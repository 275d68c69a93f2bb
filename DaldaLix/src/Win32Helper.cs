/*
 * Wraps coredll GDI and notification-LED calls used for drawing and for a short vibration. The
 * Graphics-based helpers take a device context from the Graphics, make the native call and release
 * the context again. FillRoundedRectangle selects its own pen and brush into that context and, in
 * finally, puts the previous objects back before deleting its own. The structs mirror native
 * layouts passed by value or in arrays: the gradient class builds TRIVERTEX and GRADIENT_RECT
 * arrays for the GradientFill import. Vibrate pulses the LED device on a separate thread.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Threading;

namespace DaldaLix
{
    internal class Win32Helper
    {
        /// <summary>
        /// Used as the FillDirection values of the gradient class and passed to GradientFill as its
        /// mode.
        /// </summary>
        public const int GRADIENT_FILL_RECT_H = 0;
        public const int GRADIENT_FILL_RECT_V = 1;

        private const int PS_SOLID = 0;
        private const int PS_DASH = 1;

        private const int NULL_BRUSH = 5;

        private const int NLED_SETTINGS_INFO_ID = 2;

        public const uint BLACKNESS = 0x00000042;
        public const uint DSTINVERT = 0x00550009;
        public const uint MERGECOPY = 0x00C000CA;
        public const uint MERGEPAINT = 0x00BB0226;
        public const uint NOTSRCCOPY = 0x00330008;
        public const uint NOTSRCERASE = 0x001100A6;
        public const uint PATCOPY = 0x00F00021;
        public const uint PATINVERT = 0x005A0049;
        public const uint PATPAINT = 0x00FB0A09;
        public const uint SRCAND = 0x008800C6;
        public const uint SRCCOPY = 0x00CC0020;
        public const uint SRCERASE = 0x00440328;
        public const uint SRCINVERT = 0x00660046;
        public const uint SRCPAINT = 0x00EE0086;
        public const uint WHITENESS = 0x00FF0062;

        /// <summary>
        /// The raster operation codes that SenseSlider passes to BitBlt, grouped under one name.
        /// </summary>
        public static class TernaryRasterOperations
        {
            public const uint SRCCOPY = Win32Helper.SRCCOPY;
            public const uint BLACKNESS = Win32Helper.BLACKNESS;
        }

        #region imports
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool GradientFill(IntPtr hdc, TRIVERTEX[] pVertex, uint dwNumVertex, GRADIENT_RECT[] pMesh, uint dwNumMesh, uint dwMode);

        [DllImport("coredll.dll")]
        private static extern IntPtr CreatePen(int fnPenStyle, int nWidth, uint crColor);

        [DllImport("coredll.dll")]
        private static extern int SetBrushOrgEx(IntPtr hdc, int nXOrg, int nYOrg, ref Point lppt);

        [DllImport("coredll.dll")]
        private static extern IntPtr CreateSolidBrush(uint color);

        [DllImport("coredll.dll")]
        private static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobject);

        [DllImport("coredll.dll")]
        private static extern bool DeleteObject(IntPtr hgdiobject);

        [DllImport("coredll", SetLastError = true)]
        public static extern IntPtr GetStockObject(int fnObject);

        [DllImport("coredll.dll")]
        private static extern bool RoundRect(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidth, int nHeight);

        [DllImport("coredll.dll")]
        public static extern int AlphaBlend(IntPtr hdcDest, int xDest, int yDest, int cxDest, int cyDest, IntPtr hdcSrc, int xSrc, int ySrc, int cxSrc, int cySrc, BlendFunction blendFunction);

        [DllImport("coredll.dll")]
        public static extern int BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, uint dwRop);

        [DllImport("Coredll")]
        private static extern bool NLedSetDevice(int deviceId, ref NLED_SETTINGS_INFO info);
        #endregion

        /// <summary>
        /// For example, a colour with R 0x12, G 0x34 and B 0x56 becomes 0x00563412. Alpha is
        /// dropped.
        /// </summary>
        private static uint GetColorRef(Color value)
        {
            // Packs the colour in red-low byte order, 0x00BBGGRR; a COLORREF's top byte stays zero.
            return (uint)value.B << 16 | (uint)value.G << 8 | value.R;
        }

        #region rounded rectangle
        public static void FillRoundedRectangle(Graphics graphics, Pen border, Color color, Rectangle rectangle, Size ellipseSize)
        {
            Point oldOrigin = new Point();
            IntPtr hdc = graphics.GetHdc();

            // Any dash style other than Solid becomes PS_DASH. The pen width is truncated to an
            // int, so 1.5 becomes 1.
            int penStyle = border.DashStyle == DashStyle.Solid ? PS_SOLID : PS_DASH;
            IntPtr pen = CreatePen(penStyle, (int)border.Width, GetColorRef(border.Color));

            IntPtr brush = IntPtr.Zero;
            IntPtr oldPen = IntPtr.Zero;
            IntPtr oldBrush = IntPtr.Zero;
            // Color.Empty selects the stock null brush, so RoundRect draws only the border and
            // leaves the interior unpainted.
            if (color == Color.Empty)
                brush = GetStockObject(NULL_BRUSH);
            else
                brush = CreateSolidBrush(GetColorRef(color));

            // The previous pen and brush are taken inside try, so an exception before selection
            // leaves them zero and finally skips restoring them.
            try
            {
                // Aligns any brush pattern to the rectangle's top-left corner. The previous origin
                // is saved into oldOrigin and restored in finally.
                SetBrushOrgEx(hdc, rectangle.Left, rectangle.Top, ref oldOrigin);
                // The objects previously selected into the device context are kept to be put back
                // in finally, so the pen and a created brush can be deleted there.
                oldPen = SelectObject(hdc, pen);
                oldBrush = SelectObject(hdc, brush);
                // The last two arguments are the width and height of the ellipse that rounds each
                // corner.
                RoundRect(hdc, rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom, ellipseSize.Width, ellipseSize.Height);
            }
            finally
            {
                SetBrushOrgEx(hdc, oldOrigin.X, oldOrigin.Y, ref oldOrigin);
                if (oldBrush != IntPtr.Zero)
                    SelectObject(hdc, oldBrush);
                if (oldPen != IntPtr.Zero)
                    SelectObject(hdc, oldPen);
                // The pen and brush are deleted only after the old objects have been selected
                // back, because GDI does not delete an object that is still selected into a device
                // context.
                DeleteObject(pen);
                // The stock NULL_BRUSH is not deleted.
                if (color != Color.Empty)
                    DeleteObject(brush);
                graphics.ReleaseHdc(hdc);
            }
        }
        #endregion

        #region alpha blend
        /// <summary>
        /// Both Graphics hold their device contexts until the blend ends and are released in
        /// reverse order.
        /// </summary>
        public static void DoAlphaBlend(Graphics target, Graphics source, int left, int top, int width, int height, byte alpha)
        {
            IntPtr hdcDst = target.GetHdc();
            IntPtr hdcSrc = source.GetHdc();

            BlendFunction blendFunction = new BlendFunction();
            blendFunction.BlendOp = (byte)BlendOperation.AC_SRC_OVER;
            blendFunction.BlendFlags = (byte)Win32Helper.BlendFlags.Zero;
            // One alpha value applies to the whole source. For example, 128 gives roughly half
            // source and half destination.
            blendFunction.SourceConstantAlpha = alpha;
            // Zero means the source's own per-pixel alpha is ignored and only SourceConstantAlpha
            // applies.
            blendFunction.AlphaFormat = 0;

            // The source is read from its origin with the same width and height as the
            // destination, so nothing is stretched.
            AlphaBlend(hdcDst, left, top, width, height, hdcSrc, 0, 0, width, height, blendFunction);

            source.ReleaseHdc(hdcSrc);
            target.ReleaseHdc(hdcDst);
        }

        public static void DoAlphaBlend(IntPtr hdcDst, IntPtr hdcSrc, int left, int top, int width, int height, byte alpha)
        {
            BlendFunction blendFunction = new BlendFunction();
            blendFunction.BlendOp = (byte)BlendOperation.AC_SRC_OVER;
            blendFunction.BlendFlags = (byte)Win32Helper.BlendFlags.Zero;
            blendFunction.SourceConstantAlpha = alpha;
            blendFunction.AlphaFormat = 0;

            AlphaBlend(hdcDst, left, top, width, height, hdcSrc, 0, 0, width, height, blendFunction);
        }

        /// <summary>
        /// The Image is wrapped in a temporary Graphics that is disposed after the blend.
        /// </summary>
        public static void DoAlphaBlend(Graphics target, Image source, int left, int top, int width, int height, byte alpha)
        {
            using (Graphics sourceGraphics = Graphics.FromImage(source))
            {
                DoAlphaBlend(target, sourceGraphics, left, top, width, height, alpha);
            }
        }
        #endregion

        #region vibrate
        /// <summary>
        /// The pulse runs on a new thread so the caller is not blocked for the 30 ms sleep. Each
        /// call starts its own thread, so calls close together overlap.
        /// </summary>
        public static void Vibrate()
        {
            Thread vibrateThread = new Thread(new ThreadStart(VibrateThreadRun));
            vibrateThread.Start();
        }

        private static void SetVibrate(bool state)
        {
            NLED_SETTINGS_INFO info = new NLED_SETTINGS_INFO();
            // Only LedNum and OffOnBlink are set. The cycle and timing fields stay zero.
            info.LedNum = 1;
            info.OffOnBlink = state ? 1 : 0;
            // Drives notification device 1 on or off through NLedSetDevice, passing the settings
            // info id. The return value is ignored.
            NLedSetDevice(NLED_SETTINGS_INFO_ID, ref info);
        }

        private static void VibrateThreadRun()
        {
            SetVibrate(true);
            Thread.Sleep(30);
            SetVibrate(false);
        }
        #endregion

        #region structures
        public struct TRIVERTEX
        {
            public int x;
            public int y;
            public ushort Red;
            public ushort Green;
            public ushort Blue;
            public ushort Alpha;

            /// <summary>
            /// The Color channels are bytes widened to ushort and then scaled by the other
            /// constructor.
            /// </summary>
            public TRIVERTEX(int x, int y, Color color, ushort alpha)
                : this(x, y, (ushort)color.R, (ushort)color.G, (ushort)color.B, alpha)
            {
            }

            public TRIVERTEX(int x, int y, ushort red, ushort green, ushort blue, ushort alpha)
            {
                this.x = x;
                this.y = y;
                // Native vertices use 16-bit channels, so each 8-bit value is moved into the high
                // byte. For example, 0xff becomes 0xff00. A value above 255 loses its upper bits
                // in the cast: 0x1ff becomes 0xff00.
                Red = (ushort)(red << 8);
                Green = (ushort)(green << 8);
                Blue = (ushort)(blue << 8);
                Alpha = (ushort)(alpha << 8);
            }
        }

        /// <summary>
        /// Both fields are indices into the TRIVERTEX array. The gradient class uses 0 and 1, its
        /// start vertex and end vertex.
        /// </summary>
        public struct GRADIENT_RECT
        {
            public uint UpperLeft;
            public uint LowerRight;

            public GRADIENT_RECT(uint ul, uint lr)
            {
                UpperLeft = ul;
                LowerRight = lr;
            }
        }

        public enum AlphaFormat : byte
        {
            AC_SRC_ALPHA = 1,
        }

        public enum BlendFlags : byte
        {
            Zero = 0,
        }

        /// <summary>
        /// The four byte fields are kept in this order to match the native blend structure, which
        /// AlphaBlend receives by value.
        /// </summary>
        public struct BlendFunction
        {
            public byte BlendOp;
            public byte BlendFlags;
            public byte SourceConstantAlpha;
            public byte AlphaFormat;
        }

        public enum BlendOperation : byte
        {
            AC_SRC_OVER = 0,
        }

        /// <summary>
        /// Field order matches the native settings record passed by reference to NLedSetDevice.
        /// </summary>
        private struct NLED_SETTINGS_INFO
        {
            public int LedNum;
            public int OffOnBlink;
            public int TotalCycleTime;
            public int OnTime;
            public int OffTime;
            public int MetaCycleOn;
            public int MetaCycleOff;
        }

        public enum SourceConstantAlpha : byte
        {
            Transparent = 0,
            Opaque = 255,
        }
        #endregion
    }
}
