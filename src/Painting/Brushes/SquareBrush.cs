/*
 * Paints square patches of video pixels onto a canvas bitmap. AdjustSize turns a brush size into a
 * half-width in pixels. Each draw call then walks the square around the touch point, clipped to
 * the canvas, and takes each source pixel from the live YCbCr frame or from the paused bitmap. It
 * applies opacity and the color effects from settings, mixes the result with the canvas pixel,
 * writes it back, and finally renders. The two draw methods differ only in that DrawFrontPoint
 * reads the source mirrored horizontally.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Composite.Models;
using Microsoft.Devices;

namespace Composite.Painting.Brushes
{

    public class SquareBrush : BrushBase
    {

        /// <summary>
        /// Last size passed to AdjustSize. It starts at 0, so a first call with 0 returns early and
        /// leaves the half-extents at 0, which is what the scaling would give anyway.
        /// </summary>
        double previousSize;

        /// <summary>
        /// Half-width and half-height of the square in pixels, used as loop bounds by both draw
        /// methods.
        /// </summary>
        Point adjustedSize;


        public SquareBrush()
        {


        }


        public override void AdjustSize(double size)
        {
           
                if (size == previousSize)
                {
                    return;
                }

         
                previousSize = size;

                // Scales size by 50: 0.5 gives 25, so the loops run from -25 to 25 and the square
                // is 51 pixels on a side.
                var x = size * 50;
                var y = size * 50;
                AdjustedSize = x;
                adjustedSize = new Point(x, y);
            
        }
        
        public override void DrawBackPoint(byte[] currentVideoYCbCr, YCbCrPixelLayout layout, WriteableBitmap pausedVideo, WriteableBitmap canvas, Point point, Point linearVelocity)
        {

            byte red;
            byte green;
            byte blue;
            Color backColor;
            Color frontColor;
            int combinedColor;

            int cx = (int)point.X;
            int cy = (int)point.Y;

            // Computed once per call, as are the effect flags below, so the per-pixel loop only
            // branches on them.
            var opacity = ColorProcessor.GetOpacity(Settings.Default.Brush.Opacity);

            // Red, green and blue multipliers of exactly 1 count as unchanged. Any other value
            // sends every pixel through AdjustRGB.
            var isEffectRGBChanged = Settings.Default.Effects.Red != 1 ||
                Settings.Default.Effects.Green != 1 ||
                Settings.Default.Effects.Blue != 1;
            // Contrast counts as neutral within 0.04 of 1, and brightness within 0.04 of 0.5,
            // which adds under one step; those values skip the adjustment.
            var isEffectContrastChanged = System.Math.Abs(Settings.Default.Effects.Contrast - 1) > .04;
            var isEffectBrightnessChanged = System.Math.Abs(Settings.Default.Effects.Brightness - 0.5) > .04;

            for (int y = -(int)adjustedSize.Y; y <= (int)adjustedSize.Y; y++)
            {
                for (int x = -(int)adjustedSize.X; x <= (int)adjustedSize.X; x++)
                {
                    int x2 = x + cx;
                    int y2 = y + cy;

                    // Pixels outside the canvas are skipped, so a point near an edge paints only
                    // the part of the square that fits.
                    if (x2 >= 0 && y2 >= 0 && x2 < canvas.PixelWidth && y2 < canvas.PixelHeight)
                    {

                        // Row-major index: on a 640-wide canvas, (10, 2) gives 2 * 640 + 10 =
                        // 1290. The paused bitmap is read at the same index, so it has to share
                        // the canvas width.
                        int index = y2 * canvas.PixelWidth + x2;

                        if (pausedVideo == null)
                        {
                            backColor = ColorProcessor.ColorFromInt(ColorProcessor.GetArgb(layout, currentVideoYCbCr, x2, y2));

                        }
                        else
                        {
                            backColor = ColorProcessor.ColorFromInt(pausedVideo.Pixels[index]);
                        }

                        // At full opacity the source alpha is kept. Below full opacity, alpha is
                        // replaced by the value derived before the loop.
                        if (Settings.Default.Brush.Opacity < 1)
                        {
                            backColor.A = opacity;
                        }

                        // Effects run in the order RGB, contrast, brightness, and each reads the
                        // color left by the one before. Color is a struct, so the adjusted
                        // channels are copied back explicitly.
                        if (isEffectRGBChanged)
                        {
                            ColorProcessor.AdjustRGB(backColor, Settings.Default.Effects.Red, Settings.Default.Effects.Green, Settings.Default.Effects.Blue, out red, out green, out blue);
                            backColor.R = red;
                            backColor.G = green;
                            backColor.B = blue;
                        }

                        if (isEffectContrastChanged)
                        {
                            ColorProcessor.AdjustContrast(backColor, Settings.Default.Effects.Contrast, out red, out green, out blue);
                            backColor.R = red;
                            backColor.G = green;
                            backColor.B = blue;
                        }

                        if (isEffectBrightnessChanged)
                        {
                            ColorProcessor.AdjustBrightness(backColor, Settings.Default.Effects.Brightness, out red, out green, out blue);
                            backColor.R = red;
                            backColor.G = green;
                            backColor.B = blue;
                        }


                        // The finished source color is mixed with what the canvas already holds,
                        // so the result depends on earlier paint at that pixel.
                        frontColor = ColorProcessor.ColorFromInt(canvas.Pixels[index]);
                        combinedColor = ColorProcessor.MixColors(backColor, frontColor);
                        canvas.Pixels[index] = combinedColor;
                    }

                }
            }

            // The whole canvas is passed for rendering once per point, after every pixel of the
            // square is written.
            RenderToScreen(canvas);
        }

        /// <summary>
        /// Same steps as DrawBackPoint, except that the source is read at the mirrored column for
        /// both the live frame and the paused bitmap.
        /// </summary>
        public override void DrawFrontPoint(byte[] currentVideoYCbCr, YCbCrPixelLayout layout, WriteableBitmap pausedVideo, WriteableBitmap canvas, Point point, Point linearVelocity)
        {
            byte red;
            byte green;
            byte blue;
            Color backColor;
            Color frontColor;
            int combinedColor;

            int cx = (int)point.X;
            int cy = (int)point.Y;

            var opacity = ColorProcessor.GetOpacity(Settings.Default.Brush.Opacity);

            var isEffectRGBChanged = Settings.Default.Effects.Red != 1 ||
                Settings.Default.Effects.Green != 1 ||
                Settings.Default.Effects.Blue != 1;
            var isEffectContrastChanged = System.Math.Abs(Settings.Default.Effects.Contrast - 1) > .04;
            var isEffectBrightnessChanged = System.Math.Abs(Settings.Default.Effects.Brightness - 0.5) > .04;
            
            for (int y = -(int)adjustedSize.Y; y <= (int)adjustedSize.Y; y++)
            {
                for (int x = -(int)adjustedSize.X; x <= (int)adjustedSize.X; x++)
                {
                    int x2 = x + cx;
                    int y2 = y + cy;

                    if (x2 >= 0 && y2 >= 0 && x2 < canvas.PixelWidth && y2 < canvas.PixelHeight)
                    {
                        int index = y2 * canvas.PixelWidth + x2;

                        // Mirrors x within the 640-wide frame, so x2 = 0 reads column 639 and
                        // x2 = 100 reads column 539.
                        int backX = 639 - x2;

                        
                        if (pausedVideo == null)
                        {

                            backColor = ColorProcessor.ColorFromInt(ColorProcessor.GetArgb(layout, currentVideoYCbCr, backX, y2));
                        }
                        else
                        {
                            // Uses the mirrored column with the canvas width, so x2 = 100 on row 2
                            // of a 640-wide canvas reads index 2 * 640 + 539 = 1819.
                            int backIndex = y2 * canvas.PixelWidth + backX;
                            backColor = ColorProcessor.ColorFromInt(pausedVideo.Pixels[backIndex]);
                        }

                        if (Settings.Default.Brush.Opacity < 1)
                        {
                            backColor.A = opacity;
                        }

                        if (isEffectRGBChanged)
                        {
                            ColorProcessor.AdjustRGB(backColor, Settings.Default.Effects.Red, Settings.Default.Effects.Green, Settings.Default.Effects.Blue, out red, out green, out blue);
                            backColor.R = red;
                            backColor.G = green;
                            backColor.B = blue;
                        }

                        if (isEffectContrastChanged)
                        {
                            ColorProcessor.AdjustContrast(backColor, Settings.Default.Effects.Contrast, out red, out green, out blue);
                            backColor.R = red;
                            backColor.G = green;
                            backColor.B = blue;
                        }

                        if (isEffectBrightnessChanged)
                        {
                            ColorProcessor.AdjustBrightness(backColor, Settings.Default.Effects.Brightness, out red, out green, out blue);
                            backColor.R = red;
                            backColor.G = green;
                            backColor.B = blue;
                        }

                        frontColor = ColorProcessor.ColorFromInt(canvas.Pixels[index]);
                        combinedColor = ColorProcessor.MixColors(backColor, frontColor);
                        canvas.Pixels[index] = combinedColor;

                    }

                }
            }

            RenderToScreen(canvas);
        }

    }

}
