/*
 * Turns touch input into paint strokes, raised as three events: PaintStarted with the first point,
 * Painting with each later point and a velocity, and PaintCompleted at the end. Input comes from a
 * thread-pool loop polling TouchPanel, which StartTouchPoll starts and ShutdownTouchPoll stops, or
 * from the cameraCanvas manipulation handlers. The remaining methods set the canvas image and the
 * camera layers: a live feed, a faint paused frame mirrored for the front camera, and opacity
 * switches.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Composite.Controls;
using Composite.ViewModels;
using Microsoft.Xna.Framework.Input.Touch;

namespace Composite.Controls
{
    public partial class RenderCanvas : UserControl
    {
        public RenderCanvas()
		{
			InitializeComponent();
			
			this.pauseimageBrush = new ImageBrush();
		}
		
		public void StartTouchPoll()
		{
		    // The flag is cleared before the worker is queued, so the new loop does not exit at
		    // once. The margin is read here so the worker never reads the control.
		    shutdownTouch = false;
		    
		    leftMargin = (int)this.Margin.Left;
			ThreadPool.QueueUserWorkItem(state => CheckTouchPanel(state));
		}
		
		public void ShutdownTouchPoll()
		{
		    // The polling loop ends on the first pass that sees this flag; nothing waits for the
		    // worker thread to finish.
		    shutdownTouch = true;
		}
		
		bool shutdownTouch = false;
		int leftMargin;
		int pointCount = 0;
		
		private void CheckTouchPanel(object state)
		{
			while (shutdownTouch == false)
			{
				var currentState = TouchPanel.GetState();
				
				foreach (var touch in currentState)
                {
                    // Touch axes are swapped and offset: x is the Y position minus 72 and the left
                    // margin, and y is 480 minus the X position. With no margin, a touch at (100,
                    // 300) becomes (228, 380).
                    int x = (int)touch.Position.Y;
                    x -= 72;
                    x -= leftMargin;

                    double y = 480;
                    y -= touch.Position.X;

                if (touch.State == TouchLocationState.Pressed)
                {
                    pointCount = 1;
                    var start = new Point(x, y);

                        // These events fire on the thread-pool thread, not the UI thread.
                        if (PaintStarted != null)
                            PaintStarted(start);
                }
                else if (touch.State == TouchLocationState.Moved)
                {
                    pointCount++;
                    var moved = new Point(x, y);

                    if (Painting != null)
                        Painting(moved, new Point());
                }
                else // released
                {
                    // Any state other than Pressed or Moved lands here. The last point is painted
                    // before PaintCompleted, so the stroke ends where the finger lifted.
                    pointCount++;
                    var release = new Point(x, y);

                    if (Painting != null)
                        Painting(release, new Point());
                    
                    if (PaintCompleted != null)
                        PaintCompleted();
                }
			}

                Thread.Sleep(16);
            }
        }
        
        // Manipulation
        private void cameraCanvas_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            pointCount = 1;

            if (PaintStarted != null)
                PaintStarted(e.ManipulationOrigin);
        }

        private void cameraCanvas_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            pointCount++;

            // On this path the Painting event's second Point is the live linear velocity.
            var velocity = e.Velocities.LinearVelocity;

            if (Painting != null)
                Painting(e.ManipulationOrigin, velocity);
        }

        private void cameraCanvas_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            pointCount++;

            var velocity = e.FinalVelocities.LinearVelocity;

            if (Painting != null)
                Painting(e.ManipulationOrigin, velocity);
                
            if (PaintCompleted != null)
                PaintCompleted();
        }

		protected override void OnManipulationStarted(ManipulationStartedEventArgs e)
        {
            base.OnManipulationStarted(e);
        }

        protected override void OnManipulationDelta(ManipulationDeltaEventArgs e)
        {
            base.OnManipulationDelta(e);
        }

        protected override void OnManipulationCompleted(ManipulationCompletedEventArgs e)
        {
            base.OnManipulationCompleted(e);
        }
        
        public event Action<Point> PaintStarted;
        public event Action<Point,Point> Painting;
        public event Action PaintCompleted;

        internal void SetCanvas(WriteableBitmap writeableBitmap)
        {
            // A null bitmap is ignored and the previous image stays.
            if (writeableBitmap != null)
                this.image.Source = writeableBitmap;
        }

        public void SetCameraFeed(Brush brush)
		{
		    cameraCanvas.Fill = brush;
		}

        public void SetCameraPause(WriteableBitmap writeableBitmap)
        {
            if (writeableBitmap != null)
            {
                // For the front camera the frame is flipped horizontally about the canvas centre,
                // which RenderTransformOrigin (0.5, 0.5) sets in relative units.
                if (CameraService.IsFrontCamera)
                {
                    this.cameraPauseCanvas.RenderTransformOrigin = new Point(0.5,0.5);
                    this.cameraPauseCanvas.RenderTransform = new CompositeTransform {CenterX = 0.5, CenterY = 0.5, ScaleX = -1};
                }
                else
                {
                    // An unflipped transform replaces any mirror left from an earlier front-camera
                    // frame.
                    this.cameraPauseCanvas.RenderTransform = new CompositeTransform { CenterX = 0.5, CenterY = 0.5 };
                }

                pauseimageBrush.ImageSource = writeableBitmap;
                cameraPauseCanvas.Fill = pauseimageBrush;
                // The paused frame shows as a faint overlay until ClearCameraPause runs.
                cameraPauseCanvas.Opacity = 0.35;
            }
        }

        ImageBrush pauseimageBrush;
        public void ClearCameraPause()
        {
            cameraPauseCanvas.Fill = null;
            cameraPauseCanvas.Opacity = 0;
        }

        public void SetCameraVisibility()
        {
            cameraCanvas.Opacity = 0.35;
		}
		
        public void ClearCameraVisibility()
        {
            cameraCanvas.Opacity = 0.001;//This makes sure the videobrush doesnt pause.
		}
    }
}
