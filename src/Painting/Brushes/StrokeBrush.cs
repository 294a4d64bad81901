using System;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Shell;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using Matchbox.Common.Profiling;
using Composite.Models;
using Microsoft.Devices;

namespace Composite.Painting.Brushes
{
    /// <summary>
    /// Paints circular dabs of camera colour onto the canvas. Steps are a quarter of the radius, so
    /// the dabs overlap into a line.
    /// </summary>
    public class StrokeBrush
        : BrushBase
    {        

        public StrokeBrush()
        {       
        }

        public override void DrawBackPoint(byte[] currentVideoYCbCr, YCbCrPixelLayout layout,
                WriteableBitmap pausedVideo, WriteableBitmap canvas, Point point, Point linearVelocity)
        {
            // get position of touch
            int mouseX = (int)point.X;
            // Casting to int drops the fraction, so the dab centre is the touch point rounded
            // toward zero.
            int mouseY = (int)point.Y;
            // all pixels in the radius of the brush will be painted
            int radiusOfBrush = (int)AdjustedSize;
            // Example: radius 10 gives 100. Only offsets with x² + y² ≤ 100 are painted, which
            // makes a disc.
            int brushSizeSquare = radiusOfBrush * radiusOfBrush;

            // Contrast 1 is neutral, and a brightness within 0.04 of 0.5 adds under one step, so
            // values that close are skipped and leave the colour as it is.
            bool applyContrast = Math.Abs(Settings.Default.Effects.Contrast - 1) > 0.04;
            bool applyBrightness = Math.Abs(Settings.Default.Effects.Brightness - 0.5) > 0.04;
            // Channel factors of 1 are neutral. Work this out once per dab, not once per pixel.
            bool applyRGB = (Settings.Default.Effects.Red != 1) || (Settings.Default.Effects.Green != 1) || (Settings.Default.Effects.Blue != 1);

            for (int y = -radiusOfBrush; y <= radiusOfBrush; y++)
            {
                for (int x = -radiusOfBrush; x <= radiusOfBrush; x++)
                {
                    // only draw, if the pixel is inside the ellipsis
                    if ((x * x + y * y) <= brushSizeSquare)
                    {
                        // this is the position, where to draw new colors onto the image
                        int pixelPositionX = x + mouseX;
                        int pixelPositionY = y + mouseY;
 
                        // we need to check for index out of bounds, because the brushes might be too large
                        // also avoid drawing negative parts (would lead to IndexOutOfRangeException)
                        if (pixelPositionX >= 0 && pixelPositionY >= 0 &&
                            pixelPositionX < canvas.PixelWidth && pixelPositionY < canvas.PixelHeight)
                        {
                            // this is the array-position, that needs to be updated by color
                            int pixelPosition = pixelPositionY * canvas.PixelWidth + pixelPositionX;

                            Color pixelColor;

                            // when the user is still drawing, the video is still running
                            if (pausedVideo == null)
                            {
                                // get pixelColor from currentVideoStream
                                int argb = ColorProcessor.GetArgb(layout, currentVideoYCbCr, pixelPositionX, pixelPositionY);
                                pixelColor = ColorProcessor.ColorFromInt(argb);
                            }
                            // gets color out of pausedVideo
                            else
                            {
                                // A paused frame is indexed with the canvas index, so pausedVideo
                                // must have the same width as the canvas.
                                pixelColor = ColorProcessor.ColorFromInt(pausedVideo.Pixels[pixelPosition]);
                            }
                            
                            // change opacity of new drawing
                            if (Settings.Default.Brush.Opacity < 1.0)
                            {
                                // Opacity only replaces the alpha when it is below 1.0. At full
                                // opacity the source alpha stays as it is.
                                pixelColor.A = ColorProcessor.GetOpacity(Settings.Default.Brush.Opacity);
                            }

                            // CHANGE COLORCHANNEL SETTINGS OF NEW COLOR
                            // also check for useless calculation
                            byte red;
                            byte green;
                            byte blue;

                            // The order matters: channel gains go first, then contrast, then
                            // brightness. Each step works on the colour left by the one before.
                            if (applyRGB)
                            {
                                // Color is a struct, so the results come back through out values
                                // and must be written back into pixelColor.
                                ColorProcessor.AdjustRGB(pixelColor, Settings.Default.Effects.Red,
                                    Settings.Default.Effects.Green, Settings.Default.Effects.Blue,
                                    out red, out green, out blue);

                                pixelColor.R = red;
                                pixelColor.G = green;
                                pixelColor.B = blue;
                            }

                            // ADJUST CONTRAST
                            // also check for useless calculation
                            if (applyContrast)
                            {
                                ColorProcessor.AdjustContrast(pixelColor,
                                    Settings.Default.Effects.Contrast, out red, out green, out blue);

                                pixelColor.R = red;
                                pixelColor.G = green;
                                pixelColor.B = blue;
                            }

                            // ADJUST BRIGHTNESS
                            // also check for useless calculation
                            if (applyBrightness)
                            {
                                ColorProcessor.AdjustBrightness(pixelColor,
                                    Settings.Default.Effects.Brightness, out red, out green, out blue);

                                pixelColor.R = red;
                                pixelColor.G = green;
                                pixelColor.B = blue;
                            }

                            // CONVERT COLOR: mix colors of canvas and new color
                            // we need the color of the canvas, so we can paint "over" the colors
                            Color canvasColor = ColorProcessor.ColorFromInt(canvas.Pixels[pixelPosition]);
                            int arg = ColorProcessor.MixColors(pixelColor, canvasColor);

                            // SET PIXELS: set new pixels on top of existing pixels
                                canvas.Pixels[pixelPosition] = arg;
                        }
                    }
                }
            }

            // This may skip the refresh if one happened in the last 1/speed second, so the last
            // dabs of a stroke can show on screen late.
            RenderToScreen(canvas);
        }

        /// <summary>
        /// Same as DrawBackPoint, but the source X is mirrored for the front camera. The canvas is
        /// still written at the position that was not mirrored.
        /// </summary>
        public override void DrawFrontPoint(byte[] currentVideoYCbCr, YCbCrPixelLayout layout,
                WriteableBitmap pausedVideo, WriteableBitmap canvas, Point point, Point linearVelocity)
        {
            // get position of touch
            int mouseX = (int)point.X;
            int mouseY = (int)point.Y;
            // all pixels in the radius of the brush will be painted
            int radiusOfBrush = (int)AdjustedSize;
            int brushSizeSquare = radiusOfBrush * radiusOfBrush;

            bool applyContrast = Math.Abs(Settings.Default.Effects.Contrast - 1) > 0.04;
            bool applyBrightness = Math.Abs(Settings.Default.Effects.Brightness - 0.5) > 0.04;
            bool applyRGB = (Settings.Default.Effects.Red != 1) || (Settings.Default.Effects.Green != 1) || (Settings.Default.Effects.Blue != 1);

            for (int y = -radiusOfBrush; y <= radiusOfBrush; y++)
            {
                for (int x = -radiusOfBrush; x <= radiusOfBrush; x++)
                {
                    // only draw, if the pixel is inside the ellipsis
                    if ((x * x + y * y) <= brushSizeSquare)
                    {
                        // this is the position, where to draw new colors onto the image
                        int pixelPositionX = x + mouseX;
                        int pixelPositionY = y + mouseY;

                        // we need to check for index out of bounds, because the brushes might be too large
                        // also avoid drawing negative parts (would lead to IndexOutOfRangeException)
                        if (pixelPositionX >= 0 && pixelPositionY >= 0 &&
                            pixelPositionX < canvas.PixelWidth && pixelPositionY < canvas.PixelHeight)
                        {
                            // this is the array-position, that needs to be updated by color
                            int pixelPosition = pixelPositionY * canvas.PixelWidth + pixelPositionX;

                            // change index to be mirrored, because it's the FrontFacing camera
                            int mirroredStreamPixelPositionX = 639 - pixelPositionX;
                            Color pixelColor;

                            // when the user is still drawing, the video is still running
                            if (pausedVideo == null)
                            {
                                // get color from liveStream
                                int argb = ColorProcessor.GetArgb(layout, currentVideoYCbCr, mirroredStreamPixelPositionX, pixelPositionY);
                                pixelColor = ColorProcessor.ColorFromInt(argb);
                            }
                            // gets color out of pausedVideo
                            else
                            {
                                // Same row, mirrored column. This uses the canvas stride, so the
                                // paused frame must be as wide as the canvas.
                                int mirroredPausedPixelPosition = pixelPositionY * canvas.PixelWidth + mirroredStreamPixelPositionX;
                                pixelColor = ColorProcessor.ColorFromInt(pausedVideo.Pixels[mirroredPausedPixelPosition]);
                            }

                            // change opacity of new drawing
                            if (Settings.Default.Brush.Opacity < 1.0)
                            {
                                pixelColor.A = ColorProcessor.GetOpacity(Settings.Default.Brush.Opacity);
                            }

                            // CHANGE COLORCHANNEL SETTINGS OF NEW COLOR
                            // also check for useless calculation
                            byte red;
                            byte green;
                            byte blue;

                            if (applyRGB)
                            {
                                ColorProcessor.AdjustRGB(pixelColor, Settings.Default.Effects.Red,
                                    Settings.Default.Effects.Green, Settings.Default.Effects.Blue,
                                    out red, out green, out blue);

                                pixelColor.R = red;
                                pixelColor.G = green;
                                pixelColor.B = blue;
                            }

                            // ADJUST CONTRAST
                            // also check for useless calculation
                            if (applyContrast)
                            {
                                ColorProcessor.AdjustContrast(pixelColor,
                                    Settings.Default.Effects.Contrast, out red, out green, out blue);

                                pixelColor.R = red;
                                pixelColor.G = green;
                                pixelColor.B = blue;
                            }

                            // ADJUST BRIGHTNESS
                            // also check for useless calculation
                            if (applyBrightness)
                            {
                                ColorProcessor.AdjustBrightness(pixelColor,
                                    Settings.Default.Effects.Brightness, out red, out green, out blue);

                                pixelColor.R = red;
                                pixelColor.G = green;
                                pixelColor.B = blue;
                            }

                            // CONVERT COLOR: mix colors of canvas and new color
                            // we need the color of the canvas, so we can paint "over" the colors
                            Color canvasColor = ColorProcessor.ColorFromInt(canvas.Pixels[pixelPosition]);
                            int arg = ColorProcessor.MixColors(pixelColor, canvasColor);

                            // SET PIXELS: set new pixels on top of existing pixels
                            canvas.Pixels[pixelPosition] = arg;
                        }
                    }
                }
            }

            RenderToScreen(canvas);
        }

        public override void DrawFromLastPoint(byte[] currentVideoYCbCr, YCbCrPixelLayout layout,
                WriteableBitmap pausedVideo, WriteableBitmap canvas, Point point, Point linearVelocity)
        {
            if (point == lastPoint)
            {
                return;
            }

            // smaller steps than the base brush, to draw lines smoothly
            double smallerAdjustedSize = AdjustedSize / 4;

            double distance = GetDistance(lastPoint, point);
            // only draw, if the distance is greater than the step size
            if (distance > smallerAdjustedSize)
            {
                Point direction = GetDirection(point, lastPoint);
                Point normalized = Normalize(direction);
                Point multiplied = Multiply(normalized, smallerAdjustedSize);
                Point drawPoint = lastPoint;

                // do while as many times, as the step size fits into the distance
                int amount = (int)(Math.Round(distance / smallerAdjustedSize));

                for (int i = 0; i < amount; i++)
                {
                    drawPoint.X = drawPoint.X + multiplied.X;
                    drawPoint.Y = drawPoint.Y + multiplied.Y;
                    if (CameraService.IsFrontCamera)
                    {
                        DrawFrontPoint(currentVideoYCbCr, layout, pausedVideo, canvas, drawPoint, linearVelocity);
                    }
                    else
                    {
                        DrawBackPoint(currentVideoYCbCr, layout, pausedVideo, canvas, drawPoint, linearVelocity);
                    }
                }

                // Updated only when something was drawn, so moves shorter than the step add up
                // from the same start point.
                lastPoint = point;
            }
        }

    }
}
