/*
 * Paints a hue/saturation color field for a translucent picker dialog. The bitmap is built on the
 * first paint and cached in a field, so later paints only copy it. Each of the 360 columns gets
 * one fully saturated hue. Down each column, that color blends toward mid-gray: the top row is the
 * pure hue and the bottom row is gray 127.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using StedySoft.SenseSDK;
using TimeTracker.Controls.ColorPickerForm.Base;

namespace SenseTimeTracker.CommonSenseControls
{
    public class SenseHSLColorPickerDialog : ITranslucentForm
    {
        /// <summary>
        /// Null until the first OnPaint; after that it holds the generated image for reuse.
        /// </summary>
        private Bitmap bitmap;

        protected override void OnPaint(PaintEventArgs e)
        {
            if (bitmap == null)
            {
                bitmap = GenerateBitmap();
            }
            // Drawn at a fixed 20,20 offset inside the form.
            e.Graphics.DrawImage(bitmap, 20, 20);
        }

        private Bitmap GenerateBitmap()
        {
            // 360 by 360: one column per hue step and one row per saturation step.
            BitmapBuffer bb = new BitmapBuffer(360, 360);
            for (int h = 0; h < bb.Width; h++)
            {
                int rgb = 0;
                // With a width of 360 this is 60, so h / offset is 0 to 5 and selects one of the
                // six hue segments.
                int offset = bb.Width / 6;
                switch (h / offset) // 'Hue' segment
                {
                    #region Red - Yellow
                    case 0:
                        {
                            // At the exact start of a segment, the ramp formula would give (0 *
                            // 256) / 60 - 1 = -1, so the corner color is assigned directly.
                            if (h % offset == 0)
                            {
                                rgb = 0xFF0000;
                            }
                            else
                            {
                                // Green rises while red stays at 255. For h = 30: (30 * 256) / 60
                                // - 1 = 127, and 127 << 8 gives 0xFF7F00 (orange).
                                rgb = 0xFF0000 + ((((h % offset) * 256) / offset) - 1 << 8);
                            }
                            break;
                        }
                    #endregion
                    #region Yellow - Green
                    case 1:
                        {
                            if (h % offset == 0)
                            {
                                rgb = 0xFFFF00;
                            }
                            else
                            {
                                // Red falls as h advances. For h = 90: (60 - 30) * 256 / 60 - 1 =
                                // 127, giving 0x7FFF00.
                                rgb = (((((offset - (h % offset)) * 256) / offset) - 1) << 16) + 0xFF00;
                            }
                            break;
                        }
                    #endregion
                    #region Green - Cyan
                    case 2:
                        {
                            if (h % offset == 0)
                            {
                                rgb = 0x00FF00;
                            }
                            else
                            {
                                // Blue rises in the low byte while green stays at 255.
                                rgb = 0x00FF00 + (((h % offset) * 256) / offset) - 1;
                            }
                            break;
                        }
                    #endregion
                    #region Cyan - Blue
                    case 3:
                        {
                            if (h % offset == 0)
                            {
                                rgb = 0x00FFFF;
                            }
                            else
                            {
                                // Green falls in the middle byte while blue stays at 255.
                                rgb = (((((offset - (h % offset)) * 256) / offset) - 1) << 8) + 0xFF;
                            }
                            break;
                        }
                    #endregion
                    #region Blue - Magenta
                    case 4:
                        {
                            if (h % offset == 0)
                            {
                                rgb = 0x0000FF;
                            }
                            else
                            {
                                // Red rises in the high byte while blue stays at 255.
                                rgb = 0x0000FF + (((((h % offset) * 256) / offset) - 1) << 16);
                            }
                            break;
                        }
                    #endregion
                    #region Magenta - Red
                    case 5:
                        {
                            if (h % offset == 0)
                            {
                                rgb = 0xFF00FF;
                            }
                            else
                            {
                                // Blue falls back toward pure red. For h = 330 this gives
                                // 0xFF007F.
                                rgb = (((((offset - (h % offset)) * 256) / offset) - 1) + 0xFF0000);
                            }
                            break;
                        }
                    #endregion
                }
                // Each channel is interpolated linearly from its hue value (weight 1 at s = 0) to
                // 127 (weight 0 at s = 359). For red 255 at s = 180: (255 - 127) * 179 / 359 + 127
                // ≈ 190.8, which rounds to 191.
                for (int s = 0; s < bb.Height; s++)
                {
                    int red = (int)Math.Round((((rgb & 0xFF0000) >> 16) - 127.0) * (bb.Height - s - 1) / (bb.Height - 1) + 127);
                    int green = (int)Math.Round((((rgb & 0x00FF00) >> 8) - 127.0) * (bb.Height - s - 1) / (bb.Height - 1) + 127);
                    int blue = (int)Math.Round(((rgb & 0x0000FF) - 127.0) * (bb.Height - s - 1) / (bb.Height - 1) + 127);
                    // The three channels are packed back into one 0xRRGGBB value at (h, s).
                    bb[h, s] = (red << 16) + (green << 8) + blue;
                }
            }
            return bb.CreateBitmap();
        }

    }
}
