namespace Composite.Painting.Brushes
{
    /// <summary>
    /// The default brush: one disc dab of radius AdjustedSize at each touch sample. PaintEngine
    /// calls DrawBackPoint or DrawFrontPoint directly for every move, so the dab is the one
    /// StrokeBrush paints, without its stepping between points.
    /// </summary>
    public class CircleBrush
        : StrokeBrush
    {
    }
}
