namespace ManaRing.Models
{
    /// <summary>
    /// The values that the gesture levels stand for. The dialog's sliders run 0–4 and index these
    /// arrays directly, so each holds five values, ascending like the sliders.
    /// </summary>
    public static class MouseGestureThresholds
    {
        /// <summary>
        /// Degrees the cursor must turn around its start.
        /// </summary>
        public static readonly int[] Angles = { 180, 270, 360, 540, 720 };

        /// <summary>
        /// Milliseconds within which the rotation must be completed.
        /// </summary>
        public static readonly int[] Durations = { 300, 500, 800, 1200, 2000 };

        /// <summary>
        /// Pixels from the screen edge within which the cursor counts as at the edge.
        /// </summary>
        public static readonly int[] EdgeDistances = { 1, 2, 5, 10, 20 };
    }
}
