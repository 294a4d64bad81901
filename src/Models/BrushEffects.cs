/*
 * Groups red, green, blue, brightness and contrast as plain doubles, each unchecked and defaulting
 * to zero.
 */
namespace Composite.Models {
	public class BrushEffects {
		public double Red {
			get;
			set;
		}
		public double Green {
			get;
			set;
		}
		public double Blue {
			get;
			set;
		}
		public double Brightness {
			get;
			set;
		}
		public double Contrast {
			get;
			set;
		}
	}
}
