/*
 * Checks the rules the painting jobs rest on: ColorProcessor's YCbCr conversion, clamping, mixing
 * and channel adjustments, the slider scaling in BrushEffectsViewModel, UndoStack trimming, brush
 * stepping along a stroke, front-camera mirroring at the edge, and the camera's start and stop
 * states. Painting tests pick a brush through JobTests.UseBrush and then build a Phone, which
 * starts the camera on a picture and feeds its frames to a 640x480 PaintEngine.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Composite.Models;
using Composite.Painting;
using Composite.Painting.Brushes;
using Composite.ViewModels;
using Microsoft.Devices;
using Xunit;

namespace Composite.Tests
{
    /// <summary>The rules that the jobs rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Converts one pixel without a running camera: a buffer sized by the primary camera's
        /// layout holds Y, Cb and Cr at their offsets, and pixel (0,0) is read back as ARGB.
        /// </summary>
        static int Argb(byte y, byte cb, byte cr)
        {
            var layout = new PhotoCamera(CameraType.Primary).YCbCrPixelLayout;
            var buffer = new byte[layout.RequiredBufferSize];
            buffer[layout.YOffset] = y;
            buffer[layout.CbOffset] = cb;
            buffer[layout.CrOffset] = cr;
            return ColorProcessor.GetArgb(layout, buffer, 0, 0);
        }

        [Fact]
        public void ColorProcessorConvertsClampsAndMixes()
        {
            // Neutral chroma keeps the grey: 128 in every channel with full alpha.
            Assert.Equal(unchecked((int)0xFF808080), Argb(128, 128, 128));
            // Full Y with full Cr would push red past 255, and zero Y with zero Cr below 0; both
            // ends must clamp.
            Assert.Equal(255, (Argb(255, 128, 255) >> 16) & 255);
            Assert.Equal(0, (Argb(0, 128, 0) >> 16) & 255);
            Assert.Equal(255, Argb(255, 255, 128) & 255);

            Color red = Color.FromArgb(255, 255, 0, 0), blue = Color.FromArgb(255, 0, 0, 255);
            // An opaque first color covers the second completely.
            Assert.Equal(unchecked((int)0xFFFF0000), ColorProcessor.MixColors(red, blue));
            // At alpha 128 the first color takes about half: red 0x80 from red and 0x7F left from
            // blue.
            Assert.Equal(unchecked((int)0xFF80007F), ColorProcessor.MixColors(Color.FromArgb(128, 255, 0, 0), blue));
            Assert.Equal(unchecked((int)0x80800000), ColorProcessor.MixColors(Color.FromArgb(128, 255, 0, 0), new Color()));

            // Opacity maps 0..1 onto 0..255, clamps above 1, and 0.5 (127.5) rounds to 128.
            Assert.Equal(255, ColorProcessor.GetOpacity(1));
            Assert.Equal(255, ColorProcessor.GetOpacity(2));
            Assert.Equal(128, ColorProcessor.GetOpacity(0.5));
            Assert.Equal(0, ColorProcessor.GetOpacity(0));

            byte r, g, b;
            // Each channel is multiplied and clamped: 200*1.5=300 becomes 255, 100*1.5=150,
            // 20*0.5=10.
            ColorProcessor.AdjustRGB(Color.FromArgb(255, 200, 100, 20), 1.5, 1.5, 0.5, out r, out g, out b);
            Assert.Equal(new byte[] { 255, 150, 10 }, new[] { r, g, b });
            // Contrast 2 spreads around 128: 160 becomes (160-128)*2+128=192, while 200 clamps to
            // 255 and 20 to 0.
            ColorProcessor.AdjustContrast(Color.FromArgb(255, 200, 160, 20), 2, out r, out g, out b);
            Assert.Equal(new byte[] { 255, 192, 0 }, new[] { r, g, b });
            ColorProcessor.AdjustBrightness(Color.FromArgb(255, 230, 100, 20), -255, out r, out g, out b);
            Assert.Equal(new byte[] { 0, 0, 0 }, new[] { r, g, b });
        }

        [Fact]
        public void ScaleMapsBetweenTheSlidersAndTheStoredEffects()
        {
            var effects = new BrushEffectsViewModel();
            // Linear map from one range to another: 0.5 is the middle of 0..1, so it lands on 0,
            // the middle of -255..255.
            Assert.Equal(0, effects.Scale(0.5, 0, 1, -255, 255));
            Assert.Equal(255, effects.Scale(1, 0, 1, -255, 255));
            Assert.Equal(0.5, effects.Scale(0, -255, 255, 0, 1));
            Assert.Equal(0, effects.Scale(-255, -255, 255, 0, 1));
            Assert.Equal(2, effects.Scale(1, 0, 1, 0, 2));
            Assert.Equal(0.5, effects.Scale(1, 0, 2, 0, 1));
        }

        [Fact]
        public void UndoStackDropsTheOldestEntryPastMaxItems()
        {
            // With room for 10, pushing 1..11 drops 1, so the oldest is 2 and the top is 11.
            var stack = new UndoStack<int>(10);
            for (int i = 1; i <= 11; i++) stack.Push(i);
            Assert.Equal(10, stack.Count);
            Assert.Equal(2, stack.First.Value);
            Assert.Equal(11, stack.Peek());

            // Lowering MaxItems trims from the oldest end, leaving 9, 10, 11 in oldest-first
            // order.
            stack.MaxItems = 3;
            Assert.Equal(new[] { 9, 10, 11 }, stack);
            Assert.Equal(11, stack.Pop());
            Assert.Equal(10, stack.Peek());
        }

        [Fact]
        public void TheBrushesStepBetweenPointsOnlyPastAStepAndStopAtTheTouch()
        {
            // radius 5, so the stroke steps by a quarter of it
            JobTests.UseBrush(0.1, 1, options => options.IsStrokeChecked = true);
            using (var phone = new Phone(Phone.Picture(JobTests.Left, JobTests.Right)))
            {
                // Moves of 0 and 1 pixel are below the step, so only the first dab of radius 5 is
                // painted and x=106 stays 0.
                phone.Stroke(new Point(100, 100), new Point(100, 100), new Point(101, 100));
                Assert.Equal(0, phone.Pixel(106, 100));

                // A 30-pixel move is filled without gaps from 95 to 135, and 6 pixels below the
                // last touch stays 0, so the stroke stops at the touch.
                phone.Stroke(new Point(100, 200), new Point(130, 200));
                for (int x = 95; x <= 135; x++) Phone.AssertClose(JobTests.Left, phone.Pixel(x, 200));
                Assert.Equal(0, phone.Pixel(130, 206));

                // the base stepping, which the square brush keeps, steps by the whole size
                var square = new SquareBrush();
                // The square brush paints straight onto the engine's canvas; from 100 to 200 it
                // covers 95..205 and no further.
                square.StartDraw(phone.Frame(), phone.Camera.YCbCrPixelLayout, null, phone.Engine.CanvasImage, new Point(100, 300));
                square.DrawFromLastPoint(phone.Frame(), phone.Camera.YCbCrPixelLayout, null, phone.Engine.CanvasImage, new Point(200, 300), new Point());
                for (int x = 95; x <= 205; x++) Phone.AssertClose(JobTests.Left, phone.Pixel(x, 300));
                Assert.Equal(0, phone.Pixel(206, 300));
            }
        }

        [Fact]
        public void TheFrontCameraMirrorsOntoTheLastColumnAtTheEdge()
        {
            var picture = Phone.Picture(JobTests.Left, JobTests.Left);
            // Only the last column differs, so any pixel painted with Right must come from that
            // column.
            for (int y = 0; y < Phone.Height; y++) picture[y * Phone.Width + Phone.Width - 1] = JobTests.Right;
            foreach (var shape in new Action<BrushOptionsViewModel>[] { options => options.IsSquareChecked = true, null })
            {
                JobTests.UseBrush(0.04, 1, shape);
                using (var phone = new Phone(picture))
                {
                    // The front camera mirrors the frame, so x=0 on the canvas reads the picture's
                    // last column.
                    phone.Camera.FlipCamera();
                    var cameraPaused = new WriteableBitmap(Phone.Width, Phone.Height);
                    Array.Copy(phone.Camera.CaptureLatestFrame(), cameraPaused.Pixels, picture.Length);
                    phone.Engine.SetPausedVideoImage(cameraPaused.Pixels);
                    // Runs anything dispatched to the UI thread so far before the stroke.
                    Phone.DrainDispatcher();

                    phone.Stroke(new Point(0, 479));
                    // At the corner only canvas column 0 takes the last column's color; column 1
                    // already reads Left.
                    Assert.Equal(JobTests.Right, phone.Pixel(0, 479));
                    Assert.Equal(JobTests.Left, phone.Pixel(1, 479));
                }
            }
        }

        [Fact]
        public void ACameraWithNothingToShowFailsToStartAndGivesNoFrameUntilItStarts()
        {
            // With no picture the camera cannot start and reports failure through
            // CameraInitialized.
            using (var phone = new Phone(null))
            {
                Assert.False(phone.Initialized);
                Assert.False(phone.Camera.IsCameraOn);
                Assert.Null(phone.Camera.CaptureLatestYCbCrFrame());
                Assert.ThrowsAny<ArgumentException>(() => phone.Camera.CaptureLatestFrame());

                PhotoCamera.Picture = Phone.Picture(JobTests.Left, JobTests.Right);
                // Once a picture exists, toggling starts the camera; the back camera is not
                // mirrored, so the last column reads Right.
                phone.Camera.VideoToggle();
                Assert.True(phone.Initialized);
                Assert.Equal(JobTests.Right, phone.Camera.CaptureLatestFrame()[Phone.Width - 1]);

                // After Stop both captures give null, while before the first start
                // CaptureLatestFrame threw instead.
                phone.Camera.Stop();
                Assert.Null(phone.Camera.CaptureLatestFrame());
                Assert.Null(phone.Camera.CaptureLatestYCbCrFrame());
            }
        }
    }
}
