namespace ManaRing.Models
{
    /// <summary>
    /// The values follow the order of the dialog's gesture combo, whose SelectedIndex is cast to
    /// and from this type.
    /// </summary>
    public enum MouseGestureType
    {
        None = 0,
        RotateClockwise = 1,
        RotateCounterClockwise = 2,
        ScreenEdge = 3
    }
}
