/*
 * Represents a colour as hue, saturation and luminance, clamping hue to 0–360 and the other two to
 * 0–255 on every write, and converts it to RGB with integer arithmetic. The equality operators,
 * Equals and GetHashCode all compare the three clamped components. The instance ToRGB passes the
 * stored fields to the static converter.
 */
using System;

namespace TimeTracker.Controls.ColorPickerForm.Base
{
    public struct HSL
    {
        #region Declarations
        int hue;
        int saturation;
        int luminance;
        /// <summary>
        /// Empty is the default struct value, with all three components zero.
        /// </summary>
        public static readonly HSL Empty = new HSL();
        #endregion

        #region Constructor
        /// <summary>
        /// Out-of-range arguments are clamped rather than rejected, so HSL(400, -5, 300) stores
        /// 360, 0 and 255.
        /// </summary>
        public HSL(int hue, int saturation, int luminance)
        {
            this.hue = (hue > 360) ? 360 : ((hue < 0) ? 0 : hue);
            this.saturation = (saturation > 255) ? 255 : ((saturation < 0) ? 0 : saturation);
            this.luminance = (luminance > 255) ? 255 : ((luminance < 0) ? 0 : luminance);
        }
        #endregion

        public int Hue { get { return this.hue; } set { this.hue = (value > 360) ? 360 : ((value < 0) ? 0 : value); } }

        public int Saturation { get { return this.saturation; } set { this.saturation = (value > 255) ? 255 : ((value < 0) ? 0 : value); } }

        public int Luminance { get { return this.luminance; } set { this.luminance = (value > 255) ? 255 : ((value < 0) ? 0 : value); } }

        public static bool operator ==(HSL item1, HSL item2)
        {
            return ((item1.Hue == item2.Hue)
                    && (item1.Saturation == item2.Saturation)
                    && (item1.Luminance == item2.Luminance));
        }

        public static bool operator !=(HSL item1, HSL item2)
        {
            return ((item1.Hue != item2.Hue)
                    || (item1.Saturation != item2.Saturation)
                    || (item1.Luminance != item2.Luminance));
        }

        #region Conversion methods
        public static RGB ToRGB(int hue, int saturation, int luminance)
        {
            // Zero saturation gives a grey whose three components all equal the luminance.
            if (saturation == 0)
                return new RGB(luminance, luminance, luminance);

            double lum = luminance / 255.0;
            double sat = saturation / 255.0;
            double v2 = lum < 0.5 ? lum * (1 + sat) : (lum + sat) - (lum * sat);
            double v1 = 2 * lum - v2;

            // i1 and i2 are the upper and lower channel levels on the 0–255 scale; luminance 64
            // with saturation 255 gives i1 = 64*510/256 = 127 (integer division truncates) and i2
            // = 128 - 127 = 1.
            int i1 = (luminance < 128) ? luminance * (255 + saturation) / 256 : luminance + saturation - luminance * saturation / 256;
            int i2 = 2 * luminance - i1;

            double doubleHue = hue / 360.0;

            double[] doubles = new double[] { doubleHue + 1.0 / 3.0, doubleHue, doubleHue - 1.0 / 3.0 };

            // Each channel samples the hue shifted by +120, 0 and -120 degrees; the loop wraps
            // these into 0–360, so hue 0 becomes 120, 0 and 240.
            int[] integers = new int[] { hue + 120, hue, hue - 120 };

            for (int i = 0; i < 3; i++)
            {
                if (doubles[i] < 0) doubles[i] += 1.0;
                if (integers[i] < 0) integers[i] += 360;
                if (doubles[i] > 1) doubles[i] -= 1.0;
                if (integers[i] > 360) integers[i] -= 360;

                if (doubles[i] * 6 < 1)
                    doubles[i] = v1 + (v2 - v1) * 6 * doubles[i];
                else if (doubles[i] * 2 < 1)
                    doubles[i] = v2;
                else if (doubles[i] * 3 < 2)
                    doubles[i] = v1 + (v2 - v1) * (2.0 / 3.0 - doubles[i]) * 6;
                else
                    doubles[i] = v1;

                // Piecewise profile per channel: below 60 a ramp from i2 up to i1, i1 until 180, a
                // ramp back down until 240, then i2. With i1 127, i2 1 and hue 0 the channels
                // become 127, 1 and 1; hue 30 lifts the middle one to 1 + 126*30/60 = 64.
                if (integers[i] < 60)
                    integers[i] = i2 + (i1 - i2) * integers[i] / 60;
                else if (integers[i] < 180)
                    integers[i] = i1;
                else if (integers[i] < 240)
                    integers[i] = i2 + (i1 - i2) * (240 - integers[i]) / 60;
                else
                    integers[i] = i2;
            }
            // Components go to RGB in the order hue+120, hue, hue-120.
            return new RGB(integers[0], integers[1], integers[2]);
        }
        #endregion

        #region Object overrides

        public override bool Equals(object other)
        {
            // The type check keeps the unboxing cast below from throwing for other object types.
            if (other == null || this.GetType() != other.GetType())
            {
                return false;
            }
            return this == (HSL)other;
        }

        public override int GetHashCode()
        {
            // Equal colours get equal hashes because the same three components are combined; XOR
            // also maps some different colours to the same value.
            return (Hue).GetHashCode() ^ Saturation.GetHashCode() ^ Luminance.GetHashCode();
        }

        #endregion Object overrides

        public RGB ToRGB()
        {
            return ToRGB(this.hue, this.saturation, this.luminance);
        }
    }
}
