// Stand-in for the Windows Phone platform's System.Windows.Media: the colour type, the video brush
// that shows the camera (a VideoBrush starts the camera it is given, as on the phone), its
// transform, and the WriteableBitmap that holds the canvas pixels. Nothing is rendered here.
using Microsoft.Devices;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public class CompositeTransform
    {
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double Rotation { get; set; }
        public double ScaleX { get; set; } = 1.0;
    }

    public class VideoBrush
    {
        public CompositeTransform RelativeTransform { get; set; }

        /// <summary>Taking a camera as its source starts it, and the camera raises Initialized.</summary>
        public void SetSource(Camera camera)
        {
            camera.Start();
        }
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>A bitmap of ARGB ints, row by row.</summary>
    public class WriteableBitmap
    {
        public WriteableBitmap(int width, int height)
        {
            PixelWidth = width;
            PixelHeight = height;
            Pixels = new int[width * height];
        }

        public int[] Pixels { get; private set; }
        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }

        /// <summary>Asks for a redraw; there is no screen here, so the pixels are already current.</summary>
        public void Invalidate()
        {
        }
    }
}
