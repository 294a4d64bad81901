using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using Composite;
using Composite.Models;
using Microsoft.Devices;

// Does the phone's part for one touch stroke: CAMERA.ppm is what the camera sees, the points are
// the touch, and the canvas is written to CANVAS.ppm.
class Program
{
    const int Width = 640, Height = 480;

    static int Main(string[] args)
    {
        try
        {
            return Run(args);
        }
        catch (FormatException e)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }

    static int Run(string[] args)
    {
        if (args.Length < 3)
            throw new FormatException("usage: CAMERA.ppm CANVAS.ppm [circle|square|stroke] X,Y X,Y ...");

        // rest always has at least one item, since at least three arguments were checked above.
        var rest = args.Skip(2).ToList();
        BrushShape shape = BrushShape.Circle;
        // Only an all-letter word is taken as a shape, so Enum.TryParse never sees a number. An
        // empty argument counts as all letters and fails as an unknown shape. For "a.ppm b.ppm
        // SQUARE 10,20", the shape is Square (case is ignored) and the points are [(10,20)].
        if (rest[0].All(char.IsLetter))
        {
            if (!Enum.TryParse(rest[0], true, out shape))
                throw new FormatException("unknown shape '" + rest[0] + "': use circle, square or stroke");
            rest.RemoveAt(0);
        }
        Point[] points = rest.Select(ParsePoint).ToArray();
        if (points.Length == 0)
            throw new FormatException("no point given: X,Y");

        PhotoCamera.Picture = ReadPicture(args[0]);

        // as MainPage.OnNavigatedTo
        var camera = new CameraService();
        // started stays null unless CameraInitialized is raised during Init, and null counts as a
        // failed start.
        bool? started = null;
        camera.CameraInitialized += success => started = success;
        camera.Init();
        if (started != true)
            throw new FormatException("the camera did not start");
        WaitForFirstFrame(camera);

        // The brush shape goes to the shared Settings.Default, not to the engine.
        Settings.Default.Brush.Shape = shape;
        var engine = new PaintEngine(new Point(Width, Height));

        // as MainPage.renderCanvas_PaintStarted, then renderCanvas_Painting at each next point
        Settings.Default.Undo.Store(engine.CanvasImage.Pixels);
        engine.SetCurrentVideoImage(camera.CaptureLatestYCbCrFrame(), camera.YCbCrPixelLayout);
        engine.StartDraw(points[0]);
        // A fresh frame is read before every later point, so each dab copies what the camera shows
        // at that moment.
        foreach (Point point in points.Skip(1))
        {
            engine.SetCurrentVideoImage(camera.CaptureLatestYCbCrFrame(), camera.YCbCrPixelLayout);
            engine.DoDrawing(point, new Point());
        }

        camera.Stop();
        WriteCanvas(args[1], engine.CanvasImage.Pixels);
        Console.WriteLine("Painted {0} point(s) with the {1} brush; the canvas is in {2}",
            points.Length, shape.ToString().ToLowerInvariant(), args[1]);
        return 0;
    }

    /// <summary>
    /// "3,4" gives (3,4). "3" or "3,4,5" throws. Each number is parsed in the current culture.
    /// </summary>
    static Point ParsePoint(string text)
    {
        string[] parts = text.Split(',');
        double x, y;
        if (parts.Length != 2 || !double.TryParse(parts[0], out x) || !double.TryParse(parts[1], out y))
            throw new FormatException("'" + text + "' is not a point X,Y");
        return new Point(x, y);
    }

    /// <summary>The poll thread fills its buffers a moment after the camera starts.</summary>
    static void WaitForFirstFrame(CameraService camera)
    {
        // Polls up to 500 times with 10 ms between polls, about five seconds at least. A null or
        // all-zero buffer is taken to mean that no frame has been filled yet.
        for (int i = 0; i < 500; i++)
        {
            byte[] frame = camera.CaptureLatestYCbCrFrame();
            if (frame != null && frame.Any(value => value != 0)) return;
            Thread.Sleep(10);
        }
        throw new FormatException("the camera gave no frame");
    }

    /// <summary>Reads a 640x480 binary PPM (P6, maxval 255) into ARGB ints.</summary>
    static int[] ReadPicture(string path)
    {
        byte[] data;
        try
        {
            data = File.ReadAllBytes(path);
        }
        catch (IOException e)
        {
            throw new FormatException(e.Message);
        }

        // Reads the four header tokens, skipping whitespace and any '#' comment up to the end of
        // its line. A file that ends early leaves empty tokens, which the check below rejects.
        int position = 0;
        string[] header = new string[4];
        for (int i = 0; i < header.Length; i++)
        {
            while (position < data.Length && (char.IsWhiteSpace((char)data[position]) || data[position] == '#'))
            {
                if (data[position] == '#')
                    while (position < data.Length && data[position] != '\n') position++;
                else position++;
            }
            int start = position;
            while (position < data.Length && !char.IsWhiteSpace((char)data[position])) position++;
            header[i] = Encoding.ASCII.GetString(data, start, position - start);
        }
        // Steps over the single whitespace byte after maxval. With "P6\n640 480\n255\n", position
        // then points at the first red byte.
        position++;

        // Tokens are compared as text, so "0640" is rejected. Bytes past the pixel data are
        // ignored.
        if (header[0] != "P6" || header[1] != "640" || header[2] != "480" || header[3] != "255"
            || data.Length - position < Width * Height * 3)
            throw new FormatException(path + " is not a 640x480 P6 PPM with maxval 255");

        var picture = new int[Width * Height];
        for (int i = 0; i < picture.Length; i++, position += 3)
            picture[i] = unchecked((int)0xFF000000) | data[position] << 16 | data[position + 1] << 8 | data[position + 2];
        return picture;
    }

    static void WriteCanvas(string path, int[] pixels)
    {
        // The header always says 640x480, so pixels must hold 640*480 values.
        byte[] header = Encoding.ASCII.GetBytes("P6\n640 480\n255\n");
        var data = new byte[header.Length + pixels.Length * 3];
        header.CopyTo(data, 0);
        for (int i = 0; i < pixels.Length; i++)
        {
            // Only the low three bytes of each pixel are written and alpha is dropped, so an
            // unpainted pixel of 0 comes out black.
            data[header.Length + i * 3] = (byte)(pixels[i] >> 16);
            data[header.Length + i * 3 + 1] = (byte)(pixels[i] >> 8);
            data[header.Length + i * 3 + 2] = (byte)pixels[i];
        }
        File.WriteAllBytes(path, data);
    }
}
