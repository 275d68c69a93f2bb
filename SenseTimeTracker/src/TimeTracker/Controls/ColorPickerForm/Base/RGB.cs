/*
 * Holds a colour as three int channels, which the constructors and setters clamp to 0..255. The
 * struct converts to and from System.Drawing.Color, to HSL using integer arithmetic, and to a
 * packed int. Equality and hashing use the three channels only.
 */
using System;
using System.Drawing;

namespace TimeTracker.Controls.ColorPickerForm.Base
{
    /// <summary>
    /// RGB 颜色，使用范围[0,255]
    /// </summary>
    public struct RGB
    {
        #region fields

        //空对象
        public static readonly RGB Empty = new RGB();
        private int red;
        private int green;
        private int blue;

        #endregion

        #region constructors

        public RGB(int r, int g, int b)
        {
            // Out-of-range input is clamped rather than rejected; 300 becomes 255 and -5 becomes
            // 0.
            this.red = (r > 255 ? 255 : (r < 0 ? 0 : r));
            this.green = (g > 255 ? 255 : (g < 0 ? 0 : g));
            this.blue = (b > 255 ? 255 : (b < 0 ? 0 : b));
        }

        /// <summary>
        /// The alpha channel of the Color is dropped.
        /// </summary>
        public RGB(Color color)
        {
            this.red = color.R;
            this.green = color.G;
            this.blue = color.B;
        }

        #endregion

        #region properties

        public int Red
        {
            get { return this.red; }
            set { this.red = (value > 255 ? 255 : (value < 0 ? 0 : value)); }
        }

        public int Green
        {
            get { return this.green; }
            set { this.green = (value > 255 ? 255 : (value < 0 ? 0 : value)); }
        }

        public int Blue
        {
            get { return this.blue; }
            set { this.blue = (value > 255 ? 255 : (value < 0 ? 0 : value)); }
        }

        public Color Color
        {
            // The three-argument FromArgb gives an opaque colour, whatever alpha the source Color
            // had.
            get { return Color.FromArgb(this.red, this.green, this.blue); }
            set
            {
                this.red = value.R;
                this.green = value.G;
                this.blue = value.B;
            }
        }

        #endregion

        #region operators

        //判断两个RGB值是否相等
        public static bool operator ==(RGB rgb1, RGB rgb2)
        {
            return rgb1.Red == rgb2.Red
                && rgb1.Green == rgb2.Green
                && rgb1.Blue == rgb2.Blue;
        }

        //判断两个RGB值是否不相等
        public static bool operator !=(RGB rgb1, RGB rgb2)
        {
            return rgb1.Red != rgb2.Red
                || rgb1.Green != rgb2.Green
                || rgb1.Blue != rgb2.Blue;
        }

        #endregion

        #region methods

        public static HSL ToHSL(Color color)
        {
            return ToHSL(color.R, color.G, color.B);
        }

        /// <summary>
        /// 以一个整型表示转换至HSL值(只适用于(red],green,blue值在[0,255]之间时)
        /// </summary>
        /// <param name="red">red</param>
        /// <param name="green">green</param>
        /// <param name="blue">blue</param>
        /// <returns>转换后的HSL值(H[0,360],S[0,255],L[0,255]）</returns>
        public static HSL ToHSL(int red, int green, int blue)
        {
            // All steps use integer division, which truncates. For (255,128,0): max 255, min 0, h
            // = 60*128/255 = 30, l = 127, and since l < 128, s = 255*255/255 = 255, giving
            // HSL(30,255,127).
            int h = 0, s = 0, l = 0;
            int maxRGB = Math.Max(red, Math.Max(green, blue));
            int minRGB = Math.Min(red, Math.Min(green, blue));
            //计算h值
            if (maxRGB == minRGB)
            {
                h = 0;
            }
            else if (maxRGB == red && green >= blue)
            {
                h = 60 * (green - blue) / (maxRGB - minRGB);
            }
            else if (maxRGB == red && green < blue)
            {
                // Adding 360 keeps the hue non-negative. For (255,0,128): 60*(-128)/255 truncates
                // to -30, and -30 + 360 gives 330.
                h = 60 * (green - blue) / (maxRGB - minRGB) + 360;
            }
            else if (maxRGB == green)
            {
                h = 60 * (blue - red) / (maxRGB - minRGB) + 120;
            }
            else if (maxRGB == blue)
            {
                h = 60 * (red - green) / (maxRGB - minRGB) + 240;
            }
            //计算l值
            l = (maxRGB + minRGB) / 2;
            //计算s值
            if (l == 0 || maxRGB == minRGB)
            {
                s = 0;
            }
            else if (l < 128)
            {
                s = (maxRGB - minRGB) * 255 / (maxRGB + minRGB);
            }
            else
            {
                // 510 is twice the top level 255, giving the upper branch of the HSL saturation
                // formula.
                s = (maxRGB - minRGB) * 255 / (510 - (maxRGB + minRGB));
            }
            //返回
            return new HSL(h, s, l);
        }

        /// <summary>
        /// 计算HSL值
        /// </summary>
        public HSL ToHSL()
        {
            return ToHSL(this.red, this.green, this.blue);
        }

        /// <summary>
        /// 获取一个整数来表示该RGB值
        /// </summary>
        /// <returns>R*65536+G*256+B</returns>
        public int ToArgb()
        {
            // Packs the channels with no alpha bits; (255,128,0) gives 16711680 + 32768 + 0 =
            // 16744448.
            return (this.red << 16) + (this.green << 8) + this.blue;
        }

        public override bool Equals(object other)
        {
            // Any object of another type, including a boxed Color, is unequal.
            if (other == null || this.GetType() != other.GetType()) return false;
            return this == (RGB)other;
        }

        public override int GetHashCode()
        {
            // XOR of the channels gives equal colours equal hashes. Different colours can collide;
            // for example, (1,2,3) and (0,0,0) both hash to 0.
            return this.Red.GetHashCode() ^ this.Green.GetHashCode()
                 ^ this.Blue.GetHashCode();
        }



        #endregion


    }
}
