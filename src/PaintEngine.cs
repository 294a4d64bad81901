/*
 * Holds the painting canvas and the latest camera frame, and passes both to the selected brush as
 * touch input arrives. SetCurrentVideoImage stores the raw YCbCr buffer and its layout. StartDraw
 * begins a stroke and DoDrawing continues it; each picks the circle, square or stroke brush from
 * Settings.Default.Brush.Shape, creates it on first use, and draws nothing until a frame and
 * layout have been set. While video is paused, SetPausedVideoImage keeps a still ARGB copy in
 * currentVideo, which is also handed to the brushes, and unpausing drops that copy. ClearCanvas
 * and SetImage replace the canvas contents.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Composite.Painting.Brushes;
using Microsoft.Devices;
using Composite.Painting;
using Composite.Models;

namespace Composite
{
    public class PaintEngine
    {
        /// <summary>
        /// Raw camera buffer from SetCurrentVideoImage. It and layout must both be non-null before
        /// any brush draws.
        /// </summary>
        byte[] currentVideoYCbCr;
        YCbCrPixelLayout layout;

        /// <summary>
        /// Still frame used while paused. It is null while video is live, or until
        /// SetPausedVideoImage's dispatched creation has run; brushes receive it either way.
        /// </summary>
        WriteableBitmap currentVideo;

        CircleBrush circleBrush;
        SquareBrush squareBrush;
        StrokeBrush strokeBrush;

        WriteableBitmap canvas;
        /// <summary>
        /// The setter only swaps the reference. It does not copy pixels or invalidate.
        /// </summary>
        public WriteableBitmap CanvasImage
        {
            get { return this.canvas; }
            set
            {
                if (this.canvas != value)
                {
                    this.canvas = value;
                }
            }
        }

        bool isVideoPaused;
        public bool IsVideoPaused
        {
            get { return this.isVideoPaused; }
            set
            {
                if (this.isVideoPaused != value)
                {
                    // Going from paused to live drops the still frame, so the next pause builds a
                    // fresh bitmap in SetPausedVideoImage.
                    if (this.isVideoPaused == true) currentVideo = null;
                    this.isVideoPaused = value;
                }
            }
        }

        public PaintEngine(Point point)
        {
            // Fractional sizes are truncated by the int casts.
            this.canvas = new WriteableBitmap((int)point.X, (int)point.Y);
        }

        public void StartDraw(Point point)
        {
            // Shape values other than these three fall through the switch and draw nothing.
            switch (Settings.Default.Brush.Shape)
            {
                case BrushShape.Circle:
                    if (circleBrush == null) circleBrush = new CircleBrush();
                    if (currentVideoYCbCr != null && layout != null) circleBrush.StartDraw(this.currentVideoYCbCr, this.layout, currentVideo, this.canvas, point);
                    break;
                case BrushShape.Square:
                    if (squareBrush == null) squareBrush = new SquareBrush();
                    if (currentVideoYCbCr != null && layout != null) squareBrush.StartDraw(this.currentVideoYCbCr, this.layout, currentVideo, this.canvas, point);
                    break;
                case BrushShape.Stroke:
                    if (strokeBrush == null) strokeBrush = new StrokeBrush();
                    if (currentVideoYCbCr != null && layout != null) strokeBrush.StartDraw(this.currentVideoYCbCr, this.layout, currentVideo, this.canvas, point);
                    break;
            }

            
        }

        public void DoDrawing(Point point, Point linearVelocity)
        {
            switch (Settings.Default.Brush.Shape)
            {
                case BrushShape.Circle:
                    if (circleBrush == null) circleBrush = new CircleBrush();
                    if (this.currentVideoYCbCr != null && layout != null)
                    {
                        // The front and back cameras use separate brush methods. The stroke brush
                        // below uses one method for both.
                        if (CameraService.IsFrontCamera)
                            circleBrush.DrawFrontPoint(this.currentVideoYCbCr, this.layout, currentVideo, this.canvas, point, linearVelocity);
                        else
                            circleBrush.DrawBackPoint(this.currentVideoYCbCr, this.layout, currentVideo, this.canvas, point, linearVelocity);  
                    }
                    break;
                case BrushShape.Square:
                    if (squareBrush == null) squareBrush = new SquareBrush();
                    if (this.currentVideoYCbCr != null && layout != null)
                    {
                        if (CameraService.IsFrontCamera)
                            squareBrush.DrawFrontPoint(this.currentVideoYCbCr, this.layout, currentVideo, this.canvas, point, linearVelocity);
                        else
                            squareBrush.DrawBackPoint(this.currentVideoYCbCr, this.layout, currentVideo, this.canvas, point, linearVelocity);
                    }
                    break;
                case BrushShape.Stroke:
                    if (strokeBrush == null) strokeBrush = new StrokeBrush();
                    if (this.currentVideoYCbCr != null && layout != null)
                        strokeBrush.DrawFromLastPoint(this.currentVideoYCbCr, this.layout, currentVideo, this.canvas, point, linearVelocity);
                    break;
            }
        
        }

        /// <summary>
        /// Only the references are stored. Arrays are reference types, so later writes into the
        /// caller's buffer show up in the next draw.
        /// </summary>
        public void SetCurrentVideoImage(byte[] pixels, YCbCrPixelLayout layout)
        {
            this.layout = layout;
            currentVideoYCbCr = pixels;
        }

        public void SetPausedVideoImage(int[] pixels)
        {
            // The first call while paused schedules creation of the still bitmap through the
            // dispatcher. If that runs later, currentVideo is still null below, and this call's
            // pixels reach the bitmap only through the dispatched copy.
            if (currentVideo == null) SmartDispatcher.Dispatch(() =>
            {
                currentVideo = new WriteableBitmap(this.canvas.PixelWidth, this.canvas.PixelHeight);

                // pixels must not be longer than the canvas pixel count, or Array.Copy throws.
                Array.Copy(pixels, currentVideo.Pixels, pixels.Length);
                currentVideo.Invalidate();
            });

            // Read once, since unpausing clears currentVideo from another thread.
            WriteableBitmap video = currentVideo;
            if (video != null)
            {
                // Pixels are copied on the calling thread. Only the Invalidate is dispatched to
                // the UI thread.
                Array.Copy(pixels, video.Pixels, pixels.Length);

                SmartDispatcher.Dispatch(() =>
                {
                    video.Invalidate();
                });
            }
        }

        internal void ClearCanvas()
        {
            // Zeroing every pixel leaves the canvas fully transparent.
            Array.Clear(this.canvas.Pixels, 0, this.canvas.Pixels.Length);
            this.canvas.Invalidate();
        } 

        internal void SetImage(int[] pixels)
        {
            // Copies into the existing canvas, so anything bound to it sees the new image. A
            // shorter array leaves the remaining pixels unchanged.
            Array.Copy(pixels, this.canvas.Pixels, pixels.Length);
            this.canvas.Invalidate();
        }
    }
}
