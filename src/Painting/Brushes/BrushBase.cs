/*
 * Base for brushes that stamp colour onto a canvas, taking that colour from the camera frame or
 * from a paused image. StartDraw stores the touch point in lastPoint and stamps once there.
 * DrawFromLastPoint then fills the gap to each new point with stamps spaced by AdjustedSize,
 * calling DrawFrontPoint or DrawBackPoint depending on CameraService.IsFrontCamera. Subclasses
 * implement those two stamp methods and call RenderToScreen, which limits how often the canvas is
 * invalidated. StartDraw must run before DrawFromLastPoint so that lastPoint and the size are set.
 */
using System;
using System.Windows;
using Microsoft.Phone.Shell;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using Matchbox.Common.Profiling;
using Microsoft.Devices;
using Composite.Models;

namespace Composite.Painting.Brushes
{
    public abstract class BrushBase
    {
       public abstract void DrawBackPoint(byte[] currentVideoYCbCr, YCbCrPixelLayout layout,
                WriteableBitmap pausedVideo, WriteableBitmap canvas, Point point, Point linearVelocity);
       public abstract void DrawFrontPoint(byte[] currentVideoYCbCr, YCbCrPixelLayout layout,
                WriteableBitmap pausedVideo, WriteableBitmap canvas, Point point, Point linearVelocity);
       private double adjustedSize;
       /// <summary>
       /// Refreshes allowed per second by RenderToScreen; 10 gives a minimum gap of 1,000,000
       /// ticks, which is a tenth of a second.
       /// </summary>
       private int speed = 10;

       /// <summary>
       /// Where the previous stroke ended. It moves only when DrawFromLastPoint actually draws, so
       /// short moves add up until together they pass one step.
       /// </summary>
       internal Point lastPoint;

       private double timer;
       private long lastTicks = 0;

       public double AdjustedSize
       {
           get { return adjustedSize; }
           set
           {
               if (adjustedSize == value)
               {
                   return;
               }
               adjustedSize = value;
           }
       }

       public BrushBase()
       {
       }

       public void StartDraw(byte[] currentVideoYCbCr, YCbCrPixelLayout layout,
                WriteableBitmap pausedVideo, WriteableBitmap canvas, Point point)
       {
           lastPoint = point;
           // Picks up the current brush size setting at the start of each stroke.
           AdjustSize(Settings.Default.Brush.Size);

           if (CameraService.IsFrontCamera)
           {
               DrawFrontPoint(currentVideoYCbCr, layout, pausedVideo, canvas, point, new Point(0f,0f));
           }
           else
           {
               DrawBackPoint(currentVideoYCbCr, layout, pausedVideo, canvas, point, new Point(0f,0f));
           }
       }

       /// <summary>
       /// Stores size times 50, so a setting of 0.2 gives 10, which StrokeBrush uses as the stamp
       /// radius in pixels.
       /// </summary>
       public virtual void AdjustSize(double size)
       {
           if (adjustedSize == size)
           {
               return;
           }
           AdjustedSize = size * 50d;
       }

       public virtual void DrawFromLastPoint(byte[] currentVideoYCbCr, YCbCrPixelLayout layout,
                WriteableBitmap pausedVideo, WriteableBitmap canvas, Point point, Point linearVelocity)
       {
           // An unchanged point has nothing to draw, and returning here keeps Normalize away from
           // a zero-length vector.
           if (point == lastPoint)
           {
               return;
           }

           double distance = GetDistance(lastPoint, point);
           // only draw, if the distance is greater than the brushsize
           if (distance > AdjustedSize)
           {
               // Example: lastPoint (0,0), point (30,40) and AdjustedSize 10 give distance 50,
               // unit direction (0.6,0.8), step (6,8) and 5 stamps from (6,8) to (30,40). The
               // count is rounded, so the last stamp can land up to half a step short of or past
               // point.
               Point direction = GetDirection(point, lastPoint);
               Point normalized = Normalize(direction);
               Point multiplied = Multiply(normalized, AdjustedSize);
               Point drawPoint = lastPoint;

               // do while as many times, as the brushsize fits into the distance
               int amount = (int)(Math.Round(distance / AdjustedSize));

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

               // Set to the touch point rather than the last stamp, so the next segment starts
               // from where the finger was.
               lastPoint = point;
           }
       }

       /// <summary>
       /// Returns start minus end, so callers pass the target first to get a vector that points
       /// toward it.
       /// </summary>
       internal Point GetDirection(Point start, Point end)
       {
           double x = start.X - end.X;
           double y = start.Y - end.Y;
           return new Point(x, y);
       }

       internal double GetDistance(Point start, Point end)
       {
           return Math.Sqrt(Math.Pow(start.X-end.X,2) + Math.Pow(start.Y-end.Y,2));
       }


       internal Point Normalize(Point point)
       {
           var len = point.X * point.X + point.Y * point.Y;
           // A zero-length vector gives an infinite scalar and NaN coordinates; DrawFromLastPoint
           // only calls this after its distance checks.
           var scalar = 1 / Math.Sqrt(len);
           var normalized = Multiply(point, scalar);
           return normalized;
       }

       internal Point Multiply(Point point, double factor)
       {
           return new Point(point.X * factor, point.Y * factor);
       }

       /// <summary>
       /// Tells the GUI to refresh the canvas.
       /// It might not do it every time, if it was refreshed too recently
       /// </summary>
        protected void RenderToScreen(WriteableBitmap canvas)
        {

            double minTicks = 10000000 / speed;
            DateTime curTime = DateTime.Now;
            // Calls that come sooner than minTicks after the last refresh do not invalidate, so
            // the final stamps of a quick burst show only at the next call that gets through.
            if ((curTime.Ticks - lastTicks) > minTicks)
            {
                lastTicks = DateTime.Now.Ticks;
                // The invalidation is handed to SmartDispatcher instead of being done directly on
                // the calling thread.
                SmartDispatcher.Dispatch(() =>
                                         canvas.Invalidate()
                    );
            }
        }
    }
}
