 
 
/*
 * Exposes brush settings as bindable properties for the brush options panel. Outside design mode
 * the constructor loads them from Settings.Default.Brush; in design mode it applies fixed
 * defaults. Three checkbox-style flags stand for the brush shape: each of their setters calls
 * BoolToShape to update the shape field, and Load calls ShapeToBool to set the flag that matches
 * the stored shape. Save copies the current values and that shape field into a new options object
 * and replaces Settings.Default.Brush with it.
 */
using Composite.Models;

namespace Composite.ViewModels
{
    public class BrushOptionsViewModel : ViewModelBase
    {

        #region Private Members

        /// <summary>
        /// The shape written by Save. BoolToShape keeps it in step with the three flags, and it is
        /// not exposed directly.
        /// </summary>
        BrushShape shape;

        bool isCircleChecked;

        bool isSquareChecked;

        bool isStrokeChecked;

        bool isThicknessBasedOnSpeed;

        double size;

        double blur;

        double opacity;

        bool isPausedWhenPainting;

        double randomMotion;

        #endregion

        #region Public Members

        public bool IsCircleChecked
        {
            get
            {
                return isCircleChecked;
            }
            set
            {
                // Runs BoolToShape after every set, including when the flag is cleared, so the
                // shape follows whichever flags remain true.
                CheckForPropertyChanged(ref this.isCircleChecked, value, "IsCircleChecked");
                BoolToShape();
            }
        }

        public bool IsSquareChecked
        {
            get
            {
                return isSquareChecked;
            }
            set
            {
                CheckForPropertyChanged(ref this.isSquareChecked, value, "IsSquareChecked");
                BoolToShape();

            }
        }

        public bool IsStrokeChecked
        {
            get
            {
                return isStrokeChecked;
            }
            set
            {
                CheckForPropertyChanged(ref this.isStrokeChecked, value, "IsStrokeChecked");
                BoolToShape();
            }
        }

        public bool IsThicknessBasedOnSpeed
        {
            get
            {
                return isThicknessBasedOnSpeed;
            }
            set
            {
                CheckForPropertyChanged(ref this.isThicknessBasedOnSpeed, value, "IsThicknessBasedOnSpeed");
            }
        }

        public double Size
        {
            get
            {
                return size;
            }
            set
            {
                CheckForPropertyChanged(ref this.size, value, "Size");
            }
        }

        public double Blur
        {
            get
            {
                return blur;
            }
            set
            {
                CheckForPropertyChanged(ref this.blur, value, "Blur");
            }
        }

        public double Opacity
        {
            get
            {
                return opacity;
            }
            set
            {
                CheckForPropertyChanged(ref this.opacity, value, "Opacity");
            }
        }


        public bool IsPausedWhenPainting
        {
            get
            {
                return isPausedWhenPainting;
            }
            set
            {
                CheckForPropertyChanged(ref this.isPausedWhenPainting, value, "IsPausedWhenPainting");
            }
        }

        public double RandomMotion
        {
            get
            {
                return randomMotion;
            }
            set
            {
                CheckForPropertyChanged(ref this.randomMotion, value, "RandomMotion");
            }
        }

        #endregion

        public BrushOptionsViewModel()
        {

            // In design mode only GetDefaults runs, and stored settings are not read.
            if (MVVMHelper.DesignMode)
            {
                this.GetDefaults();
                return;
            }


            this.Load();
        }

        #region Private Methods

        /// <summary>
        /// Later checks win when several flags are true: with circle and square both set the shape
        /// is Square, and a set stroke flag overrides both. When none is true, the shape field
        /// keeps its previous value.
        /// </summary>
        void BoolToShape()
        {
            if (IsCircleChecked)
            {
                shape = BrushShape.Circle;
            }
            if (IsSquareChecked)
            {
                shape = BrushShape.Square;
            }
            if (IsStrokeChecked)
            {
                shape = BrushShape.Stroke;
            }
        }

        /// <summary>
        /// Sets only the flag for the stored shape and clears none. Any shape outside the three
        /// cases falls back to circle.
        /// </summary>
        void ShapeToBool()
        {
            switch (shape)
            {
                case BrushShape.Circle:
                    this.IsCircleChecked = true;
                    break;
                case BrushShape.Square:
                    this.IsSquareChecked = true;
                    break;
                case BrushShape.Stroke:
                    this.IsStrokeChecked = true;
                    break;
                default:
                    this.IsCircleChecked = true;
                    break;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Fixed defaults: circle shape, speed-based thickness off, pause off, and 0.5 for size,
        /// blur, opacity and random motion.
        /// </summary>
        private void GetDefaults()
        {
            shape = BrushShape.Circle;
            this.IsCircleChecked = true;
            this.IsThicknessBasedOnSpeed = false;
            this.Size = 0.5;
            this.Blur = 0.5;
            this.Opacity = 0.5;
            this.IsPausedWhenPainting = false;
            this.RandomMotion = 0.5;
        }

        /// <summary>
        /// Changes only the bound properties. Settings.Default.Brush is untouched until Save runs.
        /// </summary>
        public void Reset()
        {
            this.GetDefaults();
        }

        /// <summary>
        /// Assigns the shape field directly, then ShapeToBool raises the matching flag. The
        /// remaining values go through their property setters.
        /// </summary>
        public void Load()
        {
            this.shape = Settings.Default.Brush.Shape;
            this.ShapeToBool();
            this.IsThicknessBasedOnSpeed = Settings.Default.Brush.IsThicknessBasedOnSpeed;
            this.Size = Settings.Default.Brush.Size;
            this.Blur = Settings.Default.Brush.Blur;
            this.Opacity = Settings.Default.Brush.Opacity;
            this.IsPausedWhenPainting = Settings.Default.Brush.IsPausedWhenPainting;
            this.RandomMotion = Settings.Default.Brush.RandomMotion;
        }

        /// <summary>
        /// Builds a fresh options object rather than editing the stored one, so each save writes
        /// every field from the current view-model values.
        /// </summary>
        public void Save()
        {

            BrushOptions brush = new BrushOptions();
            brush.Shape = shape;
            brush.IsThicknessBasedOnSpeed = IsThicknessBasedOnSpeed;
            brush.Size = Size;
            brush.Blur = Blur;
            brush.Opacity = Opacity;
            brush.IsPausedWhenPainting = IsPausedWhenPainting;
            brush.RandomMotion = RandomMotion;

            Settings.Default.Brush = brush;

        }

        #endregion
    }
}
