using System;
using System.Threading;
using System.Windows;
using Composite;
using Composite.Models;
using Composite.Painting;
using Microsoft.Devices;
using Xunit;

// The tests share Settings.Default and the camera's picture.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Composite.Tests
{
    /// <summary>
    /// Does the phone's part as MainPage does: a camera started through CameraService, a 640x480
    /// PaintEngine, and touch strokes given to the engine with a fresh frame at every point.
    /// </summary>
    sealed class Phone : IDisposable
    {
        public const int Width = 640, Height = 480;
        public readonly CameraService Camera = new CameraService();
        public readonly PaintEngine Engine = new PaintEngine(new Point(Width, Height));
        public bool? Initialized;

        public Phone(int[] picture)
        {
            PhotoCamera.Picture = picture;
            Camera.CameraInitialized += success => Initialized = success;
            Camera.Init();
            if (Initialized == true) Frame();
        }

        /// <summary>Two halves: x below 320 is Left, the rest is Right.</summary>
        public static int[] Picture(int left, int right)
        {
            var picture = new int[Width * Height];
            for (int i = 0; i < picture.Length; i++) picture[i] = i % Width < Width / 2 ? left : right;
            return picture;
        }

        /// <summary>Waits until the poll thread has a frame of the picture the camera now sees.</summary>
        public byte[] Frame()
        {
            for (int i = 0; i < 300; i++)
            {
                byte[] frame = Camera.CaptureLatestYCbCrFrame();
                if (frame != null && Close(ColorProcessor.GetArgb(Camera.YCbCrPixelLayout, frame, 0, 0), PhotoCamera.Picture[0])) return frame;
                Thread.Sleep(10);
            }
            throw new TimeoutException("no camera frame");
        }

        public void Stroke(params Point[] points)
        {
            Settings.Default.Undo.Store(Engine.CanvasImage.Pixels);
            Engine.SetCurrentVideoImage(Frame(), Camera.YCbCrPixelLayout);
            Engine.StartDraw(points[0]);
            for (int i = 1; i < points.Length; i++)
            {
                Engine.SetCurrentVideoImage(Frame(), Camera.YCbCrPixelLayout);
                Engine.DoDrawing(points[i], new Point());
            }
        }

        public int Pixel(int x, int y)
        {
            return Engine.CanvasImage.Pixels[y * Width + x];
        }

        /// <summary>Runs what was dispatched so far to the UI thread.</summary>
        public static void DrainDispatcher()
        {
            using (var done = new ManualResetEventSlim())
            {
                SmartDispatcher.Dispatch(done.Set);
                Assert.True(done.Wait(5000));
            }
        }

        /// <summary>Each channel within 4 of the other's: the camera's YCbCr round trip is not exact.</summary>
        public static bool Close(int a, int b)
        {
            for (int shift = 0; shift < 32; shift += 8)
            {
                if (Math.Abs(((a >> shift) & 255) - ((b >> shift) & 255)) > 4) return false;
            }
            return true;
        }

        public static void AssertClose(int expected, int actual)
        {
            Assert.True(Close(expected, actual), string.Format("expected {0:X8}, got {1:X8}", expected, actual));
        }

        public void Dispose()
        {
            Camera.Stop();
        }
    }
}
