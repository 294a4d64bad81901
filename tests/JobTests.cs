/*
 * Tests the app's core from outside: view models change Settings.Default, and a Phone helper
 * starts the camera and paints strokes as the main page does. Settings.Default is shared and
 * saved, so each painting test first sets the brush and effects through UseBrush rather than
 * relying on what an earlier test left. The assertions read Phone.Picture(a, b) as a picture whose
 * left half (x below 320) is a and whose right half is b. Live paint passes through the camera's
 * YCbCr preview, so those colours are checked with AssertClose. Exact checks are kept for
 * untouched (0) pixels and paused frames.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using Composite.Models;
using Composite.Resources;
using Composite.ViewModels;
using Matchbox.Common.Profiling;
using Microsoft.Devices;
using Xunit;

namespace Composite.Tests
{
    /// <summary>One test a job, through the core as MainPage joins it.</summary>
    public class JobTests
    {
        /// <summary>
        /// Opaque ARGB colours: one is red 200, green 60, blue 40, the other red 30, green 90, blue
        /// 210.
        /// </summary>
        internal const int Left = unchecked((int)0xFFC83C28), Right = unchecked((int)0xFF1E5AD2);

        /// <summary>Sets the brush through the options panel's view model, as the panel does.</summary>
        internal static void UseBrush(double size, double opacity, Action<BrushOptionsViewModel> shape = null)
        {
            var options = new BrushOptionsViewModel();
            // Square and stroke are cleared before circle is checked, so only circle is left
            // checked before the shape callback may pick another.
            options.IsSquareChecked = false;
            options.IsStrokeChecked = false;
            options.IsCircleChecked = true;
            options.Size = size;
            options.Opacity = opacity;
            if (shape != null) shape(options);
            options.Save();

            // Effects are reset and saved too, so a tint saved by another test can't change the
            // painted colours.
            var effects = new BrushEffectsViewModel();
            effects.Reset();
            effects.Save();
        }

        [Fact]
        public void PaintingAStrokeCopiesTheCameraPictureThroughTheDefaultCircleBrush()
        {
            UseBrush(0.5, 1);
            using (var phone = new Phone(Phone.Picture(Left, Right)))
            {
                Assert.True(phone.Initialized);
                phone.Stroke(new Point(300, 200), new Point(340, 200));

                Assert.Equal(BrushShape.Circle, Settings.Default.Brush.Shape);
                // At size 0.5 a dab reaches 25 pixels: (300,225) is 25 below the first point and
                // painted, while (300,226) is not.
                Phone.AssertClose(Left, phone.Pixel(300, 200));
                Phone.AssertClose(Right, phone.Pixel(340, 200));
                Phone.AssertClose(Left, phone.Pixel(300, 225));
                Assert.Equal(0, phone.Pixel(300, 226));
                // (320,225) is about 32 pixels from both points, so the circle brush, which dabs
                // only at samples, leaves it transparent.
                Assert.Equal(0, phone.Pixel(320, 225));
            }
        }

        [Fact]
        public void TheShapeChosenInBrushOptionsIsTheBrushThatPaints()
        {
            UseBrush(0.5, 1, options => options.IsSquareChecked = true);
            Assert.Equal(BrushShape.Square, Settings.Default.Brush.Shape);
            using (var phone = new Phone(Phone.Picture(Left, Right)))
            {
                phone.Stroke(new Point(100, 100));
                // The square dab covers 25 pixels each way, so its corner (125,125) is painted
                // while (126,100) is not.
                Phone.AssertClose(Left, phone.Pixel(125, 125));
                Assert.Equal(0, phone.Pixel(126, 100));

                UseBrush(0.5, 1);
                phone.Stroke(new Point(100, 300), new Point(200, 300));
                // The circle brush dabs only at the two samples, each 50 pixels from (150,300), so
                // the midpoint stays empty.
                Assert.Equal(0, phone.Pixel(150, 300));

                UseBrush(0.5, 1, options => options.IsStrokeChecked = true);
                phone.Stroke(new Point(100, 400), new Point(200, 400));
                // The stroke brush also fills between samples, so the same midpoint is painted.
                Phone.AssertClose(Left, phone.Pixel(150, 400));
            }

            // A new view model loads the saved brush: stroke and opacity 1 from the last UseBrush.
            var loaded = new BrushOptionsViewModel();
            Assert.True(loaded.IsStrokeChecked);
            Assert.Equal(1, loaded.Opacity);

            loaded.IsStrokeChecked = false;
            loaded.Size = 0.9;
            // Reset brings back the defaults: circle, size 0.5, opacity 0.5.
            loaded.Reset();
            Assert.True(loaded.IsCircleChecked);
            Assert.Equal(0.5, loaded.Size);
            Assert.Equal(0.5, loaded.Opacity);
        }

        [Fact]
        public void EffectsAreStoredScaledAndThePaintFollowsThem()
        {
            UseBrush(0.1, 1);
            var effects = new BrushEffectsViewModel();
            effects.Red = 0.5;
            effects.Brightness = 0.75;
            effects.Save();
            // The panel's brightness of 0.75 is stored as 127.5. The reset contrast, which the
            // panel shows as 0.5, is stored as 1. Colour factors are stored as they are.
            Assert.Equal(0.5, Settings.Default.Effects.Red);
            Assert.Equal(127.5, Settings.Default.Effects.Brightness);
            Assert.Equal(1, Settings.Default.Effects.Contrast);

            using (var phone = new Phone(Phone.Picture(Left, Right)))
            {
                phone.Stroke(new Point(50, 50));
                // red 200 halved, then 127 added to every channel
                Phone.AssertClose(unchecked((int)0xFFE3BBA7), phone.Pixel(50, 50));
            }

            // Reading back converts the stored values into the panel's scale again.
            var loaded = new BrushEffectsViewModel();
            Assert.Equal(0.5, loaded.Red);
            Assert.Equal(0.75, loaded.Brightness);
            Assert.Equal(0.5, loaded.Contrast);

            var other = new BrushEffectsViewModel();
            loaded.Randomize();
            other.Randomize();
            // Two separate Randomize calls are expected to give different values, each in [0,
            // 0.999999].
            Assert.NotEqual(new[] { loaded.Red, loaded.Green, loaded.Blue, loaded.Brightness, loaded.Contrast },
                new[] { other.Red, other.Green, other.Blue, other.Brightness, other.Contrast });
            Assert.All(new[] { loaded.Red, loaded.Green, loaded.Blue, loaded.Brightness, loaded.Contrast },
                value => Assert.InRange(value, 0, 0.999999));
            Assert.NotEqual(1, loaded.Red);

            loaded.Reset();
            // After Reset, the colour factors are 1, and brightness and contrast sit at 0.5 on the
            // panel's scale.
            Assert.Equal(new[] { 1, 1, 1, 0.5, 0.5 },
                new[] { loaded.Red, loaded.Green, loaded.Blue, loaded.Brightness, loaded.Contrast });
        }

        [Fact]
        public void APausedFrameKeepsBeingPaintedAndTheFrontCameraPaintsMirrored()
        {
            UseBrush(0.1, 1);
            using (var phone = new Phone(Phone.Picture(Left, Left)))
            {
                var cameraPaused = new WriteableBitmap(Phone.Width, Phone.Height);
                // The frame is copied into a bitmap, and DrainDispatcher waits for the dispatched
                // work before the engine is paused.
                int[] result = phone.Camera.CaptureLatestFrame();
                Array.Copy(result, cameraPaused.Pixels, result.Length);
                phone.Engine.SetPausedVideoImage(cameraPaused.Pixels);
                Phone.DrainDispatcher();
                phone.Engine.IsVideoPaused = true;

                PhotoCamera.Picture = Phone.Picture(Right, Right);
                phone.Stroke(new Point(50, 50));
                // The camera now shows only the second colour, yet the paint is the paused first
                // colour. It is compared exactly because no YCbCr conversion is involved.
                Assert.Equal(Left, phone.Pixel(50, 50));

                // the user unpauses while the frame given last is still to be shown
                using (var gate = new ManualResetEventSlim())
                {
                    // The gate holds the dispatcher, so the paused image sent next is still queued
                    // when the user unpauses. Once it runs, it must not keep the engine painting
                    // the stale frame.
                    SmartDispatcher.Dispatch(() => gate.Wait());
                    phone.Engine.SetPausedVideoImage(cameraPaused.Pixels);
                    phone.Engine.IsVideoPaused = false;
                    gate.Set();
                    Phone.DrainDispatcher();
                }
                phone.Stroke(new Point(150, 150));
                // Live video is used again, so the camera's current colour is painted.
                Phone.AssertClose(Right, phone.Pixel(150, 150));
            }

            using (var phone = new Phone(Phone.Picture(Left, Right)))
            {
                phone.Camera.FlipCamera();
                // Flipping restarts the camera, which must report a successful start.
                Assert.True(phone.Initialized);
                Assert.Equal(CameraType.FrontFacing, phone.Camera.CameraType);
                Assert.Equal(-1, phone.Camera.LiveFeedBrush.RelativeTransform.ScaleX);
                phone.Stroke(new Point(10, 10));
                // The front camera is mirrored: (10,10) on the left side paints the right half's
                // colour.
                Phone.AssertClose(Right, phone.Pixel(10, 10));

                phone.Camera.FlipCamera();
                phone.Stroke(new Point(10, 100));
                // Flipping back ends the mirroring, so the left colour is painted again.
                Phone.AssertClose(Left, phone.Pixel(10, 100));
            }
        }

        [Fact]
        public void VideoOptionsLabelThePanelAndAreSavedToSettings()
        {
            var video = new VideoOptionsViewModel();
            Assert.Equal(AppResources.VideoCameraOn, video.VideoContent);
            Assert.Equal(AppResources.VideoPauseOn, video.PauseContent);
            Assert.False(video.IsPauseEnabled);

            video.IsVideoOn = true;
            video.SetButtonContent();
            // The labels name the action the button will take, so with the camera on the button
            // reads "Camera OFF".
            Assert.Equal("Camera OFF", video.VideoContent);
            Assert.True(video.IsPauseEnabled);

            video.IsVideoOn = false;
            video.IsPaused = true;
            video.CameraUsed = CameraType.FrontFacing;
            video.SetButtonContent();
            Assert.Equal("Pause Off", video.PauseContent);
            // Pause stays enabled while video is paused, even with the camera off.
            Assert.True(video.IsPauseEnabled);

            video.Save();
            Assert.False(Settings.Default.Video.IsVideoOn);
            Assert.True(Settings.Default.Video.IsPaused);
            Assert.Equal(CameraType.FrontFacing, Settings.Default.Video.CameraUsed);
        }

        [Fact]
        public void UndoAndRedoRestoreTheCanvas()
        {
            UseBrush(0.1, 1);
            // A fresh Undo makes the two strokes below the only entries.
            Settings.Default.Undo = new Undo();
            using (var phone = new Phone(Phone.Picture(Left, Right)))
            {
                phone.Stroke(new Point(100, 100));
                phone.Stroke(new Point(400, 300));

                var undo = Settings.Default.Undo;
                // DoUndo takes the current canvas so it can be redone, and returns the previous
                // one. After one undo, only the second dab is gone.
                phone.Engine.SetImage(undo.DoUndo(phone.Engine.CanvasImage.Pixels));
                Assert.Equal(0, phone.Pixel(400, 300));
                Assert.NotEqual(0, phone.Pixel(100, 100));

                var buttons = new UndoViewModel();
                // The buttons read the undo state when the view model is built, and again on Load.
                Assert.True(buttons.CanUndo);
                Assert.True(buttons.CanRedo);

                phone.Engine.SetImage(undo.DoRedo(phone.Engine.CanvasImage.Pixels));
                Phone.AssertClose(Right, phone.Pixel(400, 300));

                phone.Engine.SetImage(undo.DoUndo(phone.Engine.CanvasImage.Pixels));
                phone.Engine.SetImage(undo.DoUndo(phone.Engine.CanvasImage.Pixels));
                Assert.All(phone.Engine.CanvasImage.Pixels, pixel => Assert.Equal(0, pixel));
                // After two undos the canvas is back to its empty start, and a third undo has
                // nothing to give and returns null.
                Assert.Null(undo.DoUndo(phone.Engine.CanvasImage.Pixels));

                buttons.Load();
                Assert.False(buttons.CanUndo);
                Assert.True(buttons.CanRedo);
            }
        }

        [Fact]
        public void ClearCanvasLeavesItTransparent()
        {
            UseBrush(0.5, 1);
            using (var phone = new Phone(Phone.Picture(Left, Right)))
            {
                phone.Stroke(new Point(100, 100), new Point(500, 400));
                // Clearing sets every pixel to 0, which is fully transparent, not black.
                phone.Engine.ClearCanvas();
                Assert.All(phone.Engine.CanvasImage.Pixels, pixel => Assert.Equal(0, pixel));
            }
        }

        [Fact]
        public void TheUnpaidAppRunsInTrialMode()
        {
            Settings.Default.TrialMode.IsTrial();
            Assert.True(Settings.Default.TrialMode.IsTrialMode);
        }

        [Fact]
        public void WhatSettingsSavesIsReadBackByTheNextStart()
        {
            UseBrush(0.3, 1, options => options.IsStrokeChecked = true);
            Settings.Default.Guide = new Guide { IsGuideNecessary = false };
            // edited in place and assigned back, as MainPage does with the trial and the guide
            BrushOptions edited = Settings.Default.Brush;
            edited.Size = 0.4;
            Settings.Default.Brush = edited;

            // A fresh load of the core stands for the app's next start.
            var nextStart = new AssemblyLoadContext("next start", true);
            try
            {
                Assembly core = nextStart.LoadFromAssemblyPath(typeof(Settings).Assembly.Location);
                Type settingsType = core.GetType("Composite.Models.Settings");
                object settings = settingsType.GetProperty("Default").GetValue(null);
                Assert.NotSame(Settings.Default, settings);
                object brush = settingsType.GetProperty("Brush").GetValue(settings);
                Assert.Equal("Stroke", brush.GetType().GetProperty("Shape").GetValue(brush).ToString());
                Assert.Equal(0.4, brush.GetType().GetProperty("Size").GetValue(brush));
                object guide = settingsType.GetProperty("Guide").GetValue(settings);
                Assert.Equal(false, guide.GetType().GetProperty("IsGuideNecessary").GetValue(guide));
            }
            finally
            {
                // Unloading releases the second copy of the core even when an assertion fails.
                nextStart.Unload();
            }
        }

        [Fact]
        public void TheProfilerWritesItsReport()
        {
            var report = new StringWriter();
            var listener = new TextWriterTraceListener(report);
            // The profiler report goes to Trace. The listener is removed in finally so other tests
            // don't write into this StringWriter.
            Trace.Listeners.Add(listener);
            try
            {
                Profiler.Start("paint");
                Thread.Sleep(5);
                Profiler.Stop("paint");
                Profiler.ShutDown();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            string text = report.ToString();
            Assert.StartsWith("Profiler data start", text);
            // Each timer entry is named with its thread id. Lines inside the report end in "\n",
            // while the last line ends in Environment.NewLine.
            Assert.Contains("paint(" + Thread.CurrentThread.ManagedThreadId + "): \n\tAvg Time: ", text);
            Assert.Contains("\tCalls: 1\n", text);
            Assert.EndsWith("Profiler data end" + Environment.NewLine, text);
        }

        [Fact]
        public void EveryAppResourcesStringResolves()
        {
            // Counts the public static string properties of AppResources. Each must give a
            // non-empty value.
            var names = typeof(AppResources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(property => property.PropertyType == typeof(string)).ToList();
            Assert.Equal(75, names.Count);
            Assert.All(names, property => Assert.False(string.IsNullOrEmpty((string)property.GetValue(null)), property.Name));
            // VideoCameraOn is static, so it is read with a null target through the type that
            // LocalizedStrings.Resources returns.
            Assert.Equal("Camera ON", new LocalizedStrings().Resources.GetType().GetProperty("VideoCameraOn").GetValue(null));
            Assert.True(new Uri(AppResources.FlickURL).IsAbsoluteUri);
            Assert.True(new Uri(AppResources.MatchboxURL).IsAbsoluteUri);
        }
    }
}
