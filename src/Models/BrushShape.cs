/*
 * Lists the three brush shapes, with explicit values 0 to 2.
 */
namespace Composite.Models {
	public enum BrushShape {
		Circle = 0,
		Square = 1,
		Stroke = 2,
	}
}
