/*
 * Shows a live, color-adjusted camera preview next to the effect settings, and slides the panel in
 * and out. The constructor copies the view model's red, green, blue, brightness and contrast into
 * fields, and ViewModel_PropertyChanged keeps those copies current. SetCamera starts a background
 * thread running CameraPump, which converts each YCbCr camera frame to ARGB through
 * ColorProcessor, applies the enabled adjustments and writes the pixels into cameraFrame. The pump
 * hands each frame to the UI thread for Invalidate and waits for that before sleeping and
 * repeating. ClearCamera sets isShutdown, and the loop then ends after its current frame.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Threading;
using Composite.Painting;
using Composite.ViewModels;
using System.ComponentModel;
using Composite.Models;

namespace Composite.Controls
{
    public partial class BrushEffects : UserControl
    {
        /// <summary>
        /// Set while the in or out animation runs. Show and Hide return early while it is set, and
        /// the two Completed handlers clear it.
        /// </summary>
        private bool isTransitioning;
        private CameraService camera;
        private Point renderSize;
        private Thread backgroundThread;
        private object threadLock = new object();
        /// <summary>
        /// Makes the pump thread wait until the UI thread has invalidated the frame it just wrote.
        /// CameraPump resets it when it starts, and the dispatched callback sets it.
        /// </summary>
        private AutoResetEvent pauseFramesEvent = new AutoResetEvent(true);
        /// <summary>
        /// Created at the render size on the first SetCamera with the camera on, then reused. The
        /// pump writes its Pixels and the UI thread invalidates it.
        /// </summary>
        private WriteableBitmap cameraFrame;
        /// <summary>
        /// Checked at the top of each pump iteration. SetCamera clears it and ClearCamera sets it.
        /// </summary>
        private bool isShutdown;
        /// <summary>
        /// Copies that the pump thread reads every frame. Brightness and contrast hold the scaled
        /// values, not the raw 0..1 settings.
        /// </summary>
        private double red;
        private double green;
        private double blue;
        private double brightness;
        private double contrast;

        public BrushEffects()
        {
            InitializeComponent();
            this.AnimateIn.Completed += new EventHandler(AnimateIn_Completed);
            this.AnimateOut.Completed += new EventHandler(AnimateOut_Completed);
            this.cameraPreview.ManipulationStarted += new EventHandler<ManipulationStartedEventArgs>(cameraPreview_ManipulationStarted);
            this.ViewModel.PropertyChanged += new PropertyChangedEventHandler(ViewModel_PropertyChanged);

            this.red = ViewModel.Red;
            this.green = ViewModel.Green;
            this.blue = ViewModel.Blue;
            // The 0..1 settings are passed to Scale with a brightness range of -255..255 and a
            // contrast range of 0..2, the units that AdjustBrightness adds and AdjustContrast
            // multiplies by.
            this.brightness = ViewModel.Scale(ViewModel.Brightness, 0d, 1d, -255, 255);
            this.contrast = ViewModel.Scale(ViewModel.Contrast, 0d, 1d, 0, 2);
        }

        private void AnimateIn_Completed(object sender, EventArgs e)
        {
            isTransitioning = false;

            if (ShowCompleted != null) ShowCompleted();
        }

        private void AnimateOut_Completed(object sender, EventArgs e)
        {
            isTransitioning = false;

            // The control is hidden and touch disabled only once the out animation has finished,
            // so the animation stays visible while it plays.
            MainPage.HideAndDisableTouch(this);

            if (HideCompleted != null) HideCompleted();
        }

        internal void Show()
        {
            if (isTransitioning) return;
            isTransitioning = true;

            MainPage.ShowAndEnableTouch(this);
            this.AnimateIn.Begin();
        }

        internal void Hide()
        {
            if (isTransitioning) return;
            isTransitioning = true;

            AnimateOut.Begin();
            // Settings are saved as soon as the hide starts, while the out animation is still
            // running.
            this.ViewModel.Save();
        }

        public event Action ShowCompleted;
        public event Action HideCompleted;
        public event Action PreviewClicked;

        #region Events

        /// <summary>
        /// Null when DataContext is not a BrushEffectsViewModel. The constructor subscribes to it
        /// right after InitializeComponent, so the DataContext must already be in place by then.
        /// </summary>
        public BrushEffectsViewModel ViewModel
        {
            get { return DataContext as BrushEffectsViewModel; }
        }

        private void buttonReset_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ViewModel.Reset();
        }

        private void buttonRandomize_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.ViewModel.Randomize();
        }

        protected override void OnManipulationCompleted(ManipulationCompletedEventArgs e)
        {
            base.OnManipulationCompleted(e);
        }

        protected override void OnManipulationStarted(ManipulationStartedEventArgs e)
        {
            base.OnManipulationStarted(e);
        }

        protected override void OnManipulationDelta(ManipulationDeltaEventArgs e)
        {
            base.OnManipulationDelta(e);
        }

        private void cameraPreview_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // Raised when any manipulation starts on the preview, not only a tap.
            if (this.PreviewClicked != null) PreviewClicked();
        }

        #endregion


        #region Camera Preview

        public void SetCamera(CameraService camera, Point renderSize)
        {
            this.camera = camera;
            this.renderSize = renderSize;

            // The pump thread starts only when the camera is on. Otherwise the camera and size are
            // just stored and no frames are produced. Each call with the camera on starts another
            // pump thread.
            if (camera.IsCameraOn)
            {
                this.isShutdown = false;

                if (this.cameraFrame == null)
                {
                    // The bitmap is sized from renderSize only once, so a later call with a
                    // different size keeps the earlier bitmap.
                    this.cameraFrame = new WriteableBitmap((int)renderSize.X, (int)renderSize.Y);
                }
                this.videoBrush.Source = this.cameraFrame;

                this.backgroundThread = new Thread(CameraPump);
                this.backgroundThread.Start();
            }
        }

        public void ClearCamera()
        {
            // The pump notices this only at its next loop check, so it can still finish the frame
            // in progress after this returns.
            this.isShutdown = true;
            this.camera = null;
        }

        #endregion


        /// <summary>
        /// Property names not listed here are ignored. The pump picks up a changed value on its
        /// next frame, because it recomputes its flags at the start of each iteration.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Red":
                    this.red = ViewModel.Red;
                    break;
                case "Green":
                    this.green = ViewModel.Green;
                    break;
                case "Blue":
                    this.blue = ViewModel.Blue;
                    break;
                case "Brightness":
                    this.brightness = ViewModel.Scale(ViewModel.Brightness, 0d, 1d, -255, 255);
                    break;
                case "Contrast":
                    this.contrast = ViewModel.Scale(ViewModel.Contrast, 0d, 1d, 0, 2);
                    break;
            }
        }


        private void CameraPump()
        {
            // The event starts signaled. Resetting it makes the WaitOne below block until the UI
            // thread has handled this thread's first frame.
            pauseFramesEvent.Reset();

            // Read once, since ClearCamera clears the field while this thread may still run.
            var camera = this.camera;
            // The layout is read once, and its RequiredBufferSize sizes the first buffer before
            // the capture call replaces it.
            var layout = camera.YCbCrPixelLayout;

            byte[] currentPreviewBuffer = new byte[layout.RequiredBufferSize];

            while (!isShutdown)
            {
                // Computed once per frame so that a neutral adjustment is skipped. RGB runs only
                // when a channel factor differs from exactly 1. Contrast and brightness run only
                // when they are more than 0.04 from their reference values.
                bool doRGB = (this.red != 1.0) || (this.green != 1.0) || (this.blue != 1.0);
                bool doContrast = Math.Abs(this.contrast - 1.0) > 0.04;
                bool doBrightness = Math.Abs(this.brightness - 0.5) > 0.04;

                // Retrieve the latest frame from the camera.
                currentPreviewBuffer = camera.CaptureLatestYCbCrFrame();

                // Convert to a WriteableBitmap 
                for (int xFrame = 0; xFrame < 248; xFrame++)
                {
                    // Each pixel is decoded, then adjusted in this order: RGB scaling, then
                    // contrast, then brightness. Every step clamps to 0..255.
                    for (int yFrame = 0; yFrame < 480; yFrame++)
                    {
                        // GetArgb samples Y at full resolution and Cb/Cr at half resolution, then
                        // unpacks the result into a Color.
                        var color = ColorProcessor.ColorFromInt(ColorProcessor.GetArgb(layout, currentPreviewBuffer, xFrame, yFrame));

                        if (doRGB)
                        {
                            byte newR, newG, newB;
                            ColorProcessor.AdjustRGB(color, this.red, this.green, this.blue, out newR, out newG, out newB);
                            color.R = newR;
                            color.G = newG;
                            color.B = newB;
                        }

                        if (doContrast)
                        {
                            byte newR, newG, newB;
                            ColorProcessor.AdjustContrast(color, this.contrast, out newR, out newG, out newB);
                            color.R = newR;
                            color.G = newG;
                            color.B = newB;
                        }

                        if (doBrightness)
                        {
                            byte newR, newG, newB;
                            ColorProcessor.AdjustBrightness(color, this.brightness, out newR, out newG, out newB);
                            color.R = newR;
                            color.G = newG;
                            color.B = newB;
                        }

                        // Packs the channels back into ARGB. Pixels is row-major, so with a
                        // PixelWidth of 480, pixel x 3, y 2 lands at index 963.
                        int newPixel = (color.A << 24) | (color.R << 16) | (color.G << 8) | (color.B);
                        cameraFrame.Pixels[yFrame * cameraFrame.PixelWidth + xFrame] = newPixel;
                    }
                }

                // Invalidate must run on the UI thread. Setting the event there lets the pump
                // continue only after the refresh has been requested, so the next frame's writes
                // do not overlap it.
                SmartDispatcher.Dispatch(() =>
                {
                    cameraFrame.Invalidate();

                    pauseFramesEvent.Set();
                });

                pauseFramesEvent.WaitOne();

                // Sleeps 32 ms between frames, after the UI handshake.
                Thread.Sleep(32);
            }
        }
    }
}
