// Stand-in for the Windows Phone platform (Silverlight's System.Windows): the point and size types,
// and Deployment.Current, whose Dispatcher SmartDispatcher uses. No UI runs here.
using System.Windows.Threading;

namespace System.Windows
{
    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        public static bool operator ==(Point a, Point b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Point a, Point b) => !(a == b);
        public override bool Equals(object obj) => obj is Point p && this == p;
        public override int GetHashCode() => HashCode.Combine(X, Y);
    }

    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }

    /// <summary>The object that owns a dispatcher; the deployment is one.</summary>
    public class DependencyObject
    {
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    /// <summary>The running application's deployment: its dispatcher stands for the phone's UI thread.</summary>
    public class Deployment : DependencyObject
    {
        public static Deployment Current { get; } = new Deployment();
    }
}

namespace System.Windows.Threading
{
    using System.Collections.Concurrent;
    using System.Threading;

    /// <summary>
    /// Runs queued actions in order on one thread of its own, which stands for the UI thread. An
    /// action given to BeginInvoke always runs; none is dropped.
    /// </summary>
    public class Dispatcher
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        public Dispatcher()
        {
            thread = new Thread(() =>
            {
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    action();
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == thread;
        }

        public void BeginInvoke(Action action)
        {
            queue.Add(action);
        }
    }
}

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        /// <summary>Nothing here runs inside a designer.</summary>
        public static bool IsInDesignTool
        {
            get { return false; }
        }
    }
}
