// Stand-in for the Windows Phone camera (Microsoft.Devices). The device is not rebuilt: both
// cameras are present, each with a 640x480 preview of the picture that its caller gives in
// PhotoCamera.Picture (ARGB ints, row by row). The YCbCr preview is that picture in full-range
// BT.601, with Cb and Cr at half resolution, laid out as YCbCrPixelLayout says.
using System;
using System.Windows;

namespace Microsoft.Devices
{
    public enum CameraType
    {
        Primary = 0,
        FrontFacing = 1,
    }

    public class CameraOperationCompletedEventArgs : EventArgs
    {
        public CameraOperationCompletedEventArgs(bool succeeded)
        {
            Succeeded = succeeded;
        }

        public bool Succeeded { get; private set; }
    }

    /// <summary>Offsets and pitches of the Y, Cb and Cr planes in a preview buffer.</summary>
    public class YCbCrPixelLayout
    {
        public int RequiredBufferSize { get; internal set; }
        public int YOffset { get; internal set; }
        public int YPitch { get; internal set; }
        public int YXPitch { get; internal set; }
        public int CbOffset { get; internal set; }
        public int CbPitch { get; internal set; }
        public int CbXPitch { get; internal set; }
        public int CrOffset { get; internal set; }
        public int CrPitch { get; internal set; }
        public int CrXPitch { get; internal set; }
    }

    public abstract class Camera : IDisposable
    {
        public static bool IsCameraTypeSupported(CameraType type)
        {
            return true;
        }

        public event EventHandler<CameraOperationCompletedEventArgs> Initialized;

        public CameraType CameraType { get; protected set; }

        public Size PreviewResolution
        {
            get { return new Size(PhotoCamera.Width, PhotoCamera.Height); }
        }

        public YCbCrPixelLayout YCbCrPixelLayout { get; protected set; }

        /// <summary>
        /// Called when a VideoBrush takes the camera as its source. It fails while there is no
        /// 640x480 picture to show.
        /// </summary>
        internal void Start()
        {
            int[] picture = PhotoCamera.Picture;
            bool succeeded = picture != null && picture.Length == PhotoCamera.Width * PhotoCamera.Height;
            if (Initialized != null)
            {
                Initialized(this, new CameraOperationCompletedEventArgs(succeeded));
            }
        }

        public void Dispose()
        {
        }
    }

    public sealed class PhotoCamera : Camera
    {
        internal const int Width = 640;
        internal const int Height = 480;
        const int ChromaSize = (Width / 2) * (Height / 2);

        /// <summary>What the cameras see: Width x Height ARGB ints, row by row.</summary>
        public static int[] Picture { get; set; }

        public PhotoCamera(CameraType type)
        {
            CameraType = type;
            YCbCrPixelLayout = new YCbCrPixelLayout
            {
                RequiredBufferSize = Width * Height + 2 * ChromaSize,
                YOffset = 0,
                YPitch = Width,
                YXPitch = 1,
                CbOffset = Width * Height,
                CbPitch = Width / 2,
                CbXPitch = 1,
                CrOffset = Width * Height + ChromaSize,
                CrPitch = Width / 2,
                CrXPitch = 1,
            };
        }

        public void GetPreviewBufferArgb32(int[] pixelData)
        {
            Array.Copy(Picture, pixelData, Width * Height);
        }

        public void GetPreviewBufferYCbCr(byte[] pixelData)
        {
            int[] picture = Picture;
            YCbCrPixelLayout layout = YCbCrPixelLayout;
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    int argb = picture[y * Width + x];
                    pixelData[layout.YOffset + y * layout.YPitch + x * layout.YXPitch] =
                        ToByte(0.299 * Red(argb) + 0.587 * Green(argb) + 0.114 * Blue(argb));
                }
            }

            // Each chroma sample is the mean of a 2x2 block of pixels.
            for (int y = 0; y < Height / 2; y++)
            {
                for (int x = 0; x < Width / 2; x++)
                {
                    double r = 0, g = 0, b = 0;
                    for (int i = 0; i < 4; i++)
                    {
                        int argb = picture[(2 * y + i / 2) * Width + 2 * x + i % 2];
                        r += Red(argb) / 4.0;
                        g += Green(argb) / 4.0;
                        b += Blue(argb) / 4.0;
                    }
                    pixelData[layout.CbOffset + y * layout.CbPitch + x * layout.CbXPitch] =
                        ToByte(128 - 0.168736 * r - 0.331264 * g + 0.5 * b);
                    pixelData[layout.CrOffset + y * layout.CrPitch + x * layout.CrXPitch] =
                        ToByte(128 + 0.5 * r - 0.418688 * g - 0.081312 * b);
                }
            }
        }

        static int Red(int argb) { return (argb >> 16) & 255; }
        static int Green(int argb) { return (argb >> 8) & 255; }
        static int Blue(int argb) { return argb & 255; }

        static byte ToByte(double value)
        {
            return (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
        }
    }
}
