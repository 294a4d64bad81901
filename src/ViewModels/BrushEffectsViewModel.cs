/*
 * Holds brush colour, brightness and contrast as 0..1 slider values and converts them to and from
 * the stored BrushEffects through Scale. Load runs at construction outside the designer. Save
 * writes a new BrushEffects to Settings.Default, while Randomize and Reset change the sliders
 * without saving.
 */
using System; 
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Composite.Models;

namespace Composite.ViewModels
{
	public class BrushEffectsViewModel : ViewModelBase
    {
        private double red = 0;
        public double Red
        {
            get { return red; }
            set
            {
                this.CheckForPropertyChanged(ref red, value, "Red", false);
            }
        }
        
        private double green = 0;
        public double Green
        {
            get { return green; }
            set
            {
                this.CheckForPropertyChanged(ref green, value, "Green", false);
            }
        }
        
        private double blue = 0;
        public double Blue
        {
            get { return blue; }
            set
            {
                this.CheckForPropertyChanged(ref blue, value, "Blue", false);
            }
        }
        
        private double brightness = 0;
        public double Brightness
        {
            get { return brightness; }
            set
            {
                this.CheckForPropertyChanged(ref brightness, value, "Brightness", false);
            }
        }
        
        private double contrast = 0;
        public double Contrast
        {
            get { return contrast; }
            set
            {
                this.CheckForPropertyChanged(ref contrast, value, "Contrast", false);
            }
        }

        private Random randomGenerator = new Random();
        
        public BrushEffectsViewModel()
		{
            if (MVVMHelper.DesignMode)
            {
                // code to use blend design data
                GetDefaults();
            }
            else
            { 
                // real code here
                Load();
            }
		}

        private void GetDefaults()
        {
            Red = 1.0f;
            Green = 1.0f;
            Blue = 1.0f;
            // Both midpoints are 0.5, which is also what Load yields for the stored defaults of
            // brightness 0 and contrast 1.
            Brightness = 0.5f;
            Contrast = 0.5f;
        }

        private double NextValue()
        {
            double start = 0f;
            double max = 1f;
            double d = (randomGenerator.NextDouble());
            // NextDouble is in [0, 1), so with start 0 and max 1 the result stays in [0, 1).
            return d * Math.Abs(max - start) + start;
        }

        public void Randomize()
        {
            Red = NextValue();
            Green = NextValue();
            Blue = NextValue();
            Brightness = NextValue();
            Contrast= NextValue();
        }
        
        public void Reset()
        {
            GetDefaults();
        }
        
        private void Load()
        {
            Red = Settings.Default.Effects.Red;
            Green = Settings.Default.Effects.Green;
            Blue = Settings.Default.Effects.Blue;

            // Stored brightness runs from -255 to 255. For example, 255 becomes (255+255)/510 = 1,
            // and 0 becomes 255/510 = 0.5.
            Brightness = Scale(Settings.Default.Effects.Brightness, -255, 255, 0, 1);
            if (Settings.Default.Effects.Brightness == 0)
                Brightness = 0.5;

            // Stored contrast from 0 to 2 maps to 0..1, so the default of 1.0 becomes 0.5.
            Contrast = Scale(Settings.Default.Effects.Contrast, 0, 2, 0, 1);
        }
        
        public void Save()
        {
            var val = new BrushEffects();
            
            val.Red = Red;
            val.Green = Green;
            val.Blue = Blue;

            // These are the inverse mappings: brightness 0.5 gives -255 + 0.5*510 = 0, and
            // contrast 0.5 gives 0.5*2 = 1.0.
            val.Brightness = Scale(Brightness, 0, 1, -255, 255);
            val.Contrast = Scale(Contrast, 0, 1, 0, 2);
            
            // A new object is assigned, so the Effects setter sees a different reference and
            // saves.
            Settings.Default.Effects = val;
        }
        
        public double Scale(double value, double lowCurrentScale, double highCurrentScale, double lowNewScale, double highNewScale)
        {
            // When the source range starts below zero, all three values are shifted up by
            // highCurrentScale, so -255..255 becomes 0..510. The formula below then treats the
            // source range as starting at zero. It fits ranges that start at 0 or are symmetric
            // about it.
            var shifted = lowCurrentScale < 0;
            if (shifted)
            {
                value += highCurrentScale;
                lowCurrentScale += highCurrentScale;
                highCurrentScale += highCurrentScale;
            }

            // Scale the number from range lowCurrentScale..highCurrentScale to lowNewScale..highNewScale
            var newValue = lowNewScale + (value * (highNewScale - lowNewScale)) / (highCurrentScale - lowCurrentScale);
            return newValue;
        }
    }
}
