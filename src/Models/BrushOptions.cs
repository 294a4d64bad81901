/*
 * Holds brush settings as plain settable values with no range checks.
 */
namespace Composite.Models
{
	public class BrushOptions
   {
		/// <summary>
		/// Defaults to Circle, the enum's zero value, until set.
		/// </summary>
		public BrushShape Shape {
			get;
			set;
		}

		public bool IsThicknessBasedOnSpeed {
			get;set;
		}

		public double Size
		{
			get;
			set;
		}

		public double Blur
		{
			get;
			set;
		}

		public double Opacity
		{
			get;
			set;
		}

		public bool IsPausedWhenPainting {
			get;
			set;
		}

		public double RandomMotion {
			get;
			set;
		}
	}
}
