/*
 * Per-pixel color math for the camera preview and brushes. It decodes a YCbCr camera buffer to
 * packed ARGB, unpacks ARGB ints, alpha-blends two colors, and applies RGB, contrast and
 * brightness adjustments. Each adjustment passes its results through ClampToByte, so values
 * outside 0..255 saturate instead of wrapping.
 */
using System;
using System.Windows.Media;
using Microsoft.Devices;

namespace Composite.Painting
{
    public static class ColorProcessor
    {
        /// <summary>
        /// Alpha is taken from the top byte, then red, green and blue. For example, 0xFF102030
        /// gives A 255, R 16, G 32, B 48.
        /// </summary>
        internal static Color ColorFromInt(int color)
        {
            return Color.FromArgb(
                (byte)((color >> 24) & 255),
                (byte)((color >> 16) & 255),
                (byte)((color >> 8) & 255),
                (byte)(color & 255));
        }

        /// <summary>
        /// The front color is weighted by its alpha and the behind color by the remainder. Front
        /// alpha 128 (about 0.502) with R 200 over a behind R of 100 gives 100.4 + 49.8 = 150.2,
        /// truncated to 150. Result alpha is front A plus behind A times the remainder, capped at
        /// 255.
        /// </summary>
        internal static int MixColors(Color frontColor, Color behindColor)
        {
            double frontAlpha = frontColor.A / 255d;

            var mixed = Color.FromArgb(
                (byte)Math.Min(frontColor.A + behindColor.A * (1d - frontAlpha), 255d),
                (byte)Math.Min(frontColor.R * frontAlpha + behindColor.R * (1d - frontAlpha), 255d),
                (byte)Math.Min(frontColor.G * frontAlpha + behindColor.G * (1d - frontAlpha), 255d),
                (byte)Math.Min(frontColor.B * frontAlpha + behindColor.B * (1d - frontAlpha), 255d));

            return (mixed.A << 24) | (mixed.R << 16) | (mixed.G << 8) | mixed.B;
        }

        /// <summary>
        /// Y is read at every pixel, but Cb and Cr once per 2x2 block through the halved
        /// coordinates. Subtracting 128 centers chroma, so a neutral chroma byte becomes 0.
        /// </summary>
        internal static int GetArgb(YCbCrPixelLayout layout, byte[] currentPreviewBuffer, int xFramePos, int yFramePos)
        {
            int yIndex = layout.YOffset + yFramePos * layout.YPitch + xFramePos * layout.YXPitch;
            int crIndex = layout.CrOffset + (yFramePos / 2) * layout.CrPitch + (xFramePos / 2) * layout.CrXPitch;
            int cbIndex = layout.CbOffset + (yFramePos / 2) * layout.CbPitch + (xFramePos / 2) * layout.CbXPitch;

            byte y = currentPreviewBuffer[yIndex];
            int cr = currentPreviewBuffer[crIndex] - 128;
            int cb = currentPreviewBuffer[cbIndex] - 128;

            return YCbCrToArgb(y, cb, cr);
        }

        /// <summary>
        /// Shifts replace multiplies: red gets about 1.406 times Cr and blue about 1.766 times Cb.
        /// Green loses about 0.344 Cb and 0.719 Cr. For example, Y 100 with Cr 40 gives red
        /// 100+40+10+5+1 = 156.
        /// </summary>
        private static int YCbCrToArgb(byte y, int cb, int cr)
        {
            int r = y + cr + (cr >> 2) + (cr >> 3) + (cr >> 5);
            int g = y - ((cb >> 2) + (cb >> 4) + (cb >> 5)) - ((cr >> 1) + (cr >> 3) + (cr >> 4) + (cr >> 5));
            int b = y + cb + (cb >> 1) + (cb >> 2) + (cb >> 6);

            // Strong chroma can push a channel past 0..255, so each channel is clamped before
            // packing.
            r = r > 255 ? 255 : (r < 0 ? 0 : r);
            g = g > 255 ? 255 : (g < 0 ? 0 : g);
            b = b > 255 ? 255 : (b < 0 ? 0 : b);

            // Alpha is always fully opaque.
            uint argb = 0xFF000000u;
            argb |= (uint)b;
            argb |= (uint)(g << 8);
            argb |= (uint)(r << 16);
            return (int)argb;
        }

        /// <summary>
        /// Scales each channel; a factor above 1 can exceed 255, so the result is clamped.
        /// </summary>
        internal static void AdjustRGB(Color color, double red, double green, double blue, out byte r, out byte g, out byte b)
        {
            r = ClampToByte(color.R * red);
            g = ClampToByte(color.G * green);
            b = ClampToByte(color.B * blue);
        }

        internal static byte GetOpacity(double opacitySetting)
        {
            // Settings of 1 or more give 255. Below that, the setting is multiplied by 256 and
            // floored, so 0.5 gives 128.
            if (opacitySetting >= 1d) return 255;

            return (byte)Math.Floor(opacitySetting * 256d);
        }

        internal static byte ClampToByte(double value)
        {
            if (value < 0d) return 0;
            if (value > 255d) return 255;
            // The cast truncates toward zero, so 12.9 becomes 12.
            return (byte)value;
        }

        internal static void AdjustContrast(Color color, double contrastSetting, out byte r, out byte g, out byte b)
        {
            // Stretches each channel around mid-gray 128. A factor of 2 turns 160 into 192 and 40
            // into 0 after clamping; a factor of 0 makes every channel 128.
            r = ClampToByte(contrastSetting * (color.R - 128) + 128d);
            g = ClampToByte(contrastSetting * (color.G - 128) + 128d);
            b = ClampToByte(contrastSetting * (color.B - 128) + 128d);
        }

        internal static void AdjustBrightness(Color color, double brightnessSetting, out byte r, out byte g, out byte b)
        {
            // Adds the same offset to every channel. An offset of 50 turns 220 into 255 after
            // clamping, and -50 turns 30 into 0.
            r = ClampToByte(brightnessSetting + color.R);
            g = ClampToByte(brightnessSetting + color.G);
            b = ClampToByte(brightnessSetting + color.B);
        }
    }
}
