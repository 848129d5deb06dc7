/*
 * Scales between logical and device coordinates. Logical values are multiplied by the scale to get
 * device values, and device values are divided by it to get logical ones. Any scale of zero or
 * less is treated as 1. Lengths are clamped to at least 1.
 */
namespace SyncGantt.Utils
{
    /// <summary>
    /// Conversions between Gantt logical coordinates and WinForms device coordinates.
    /// </summary>
    internal static class ZoomFactorScaleMath
    {
        public const float Identity = 1.0f;

        public static float Normalize(float scale)
        {
            return scale > 0.0f ? scale : Identity;
        }

        public static int ToLogicalLength(this int deviceLength, float scale)
        {
            var normalized = Normalize(scale);
            // Rounds up, so 5 device pixels at scale 2 give ceil(2.5) = 3 logical units.
            return normalized == Identity
                ? Math.Max(1, deviceLength)
                : Math.Max(1, (int)Math.Ceiling(deviceLength / normalized));
        }

        public static int ToLogicalPosition(this int devicePosition, float scale)
        {
            var normalized = Normalize(scale);
            // The cast truncates toward zero: 5 at scale 2 gives 2, and -5 gives -2.
            return normalized == Identity
                ? devicePosition
                : (int)(devicePosition / normalized);
        }

        public static int ToDevicePosition(float logicalPosition, float scale)
        {
            var normalized = Normalize(scale);
            // MathF.Round rounds midpoints to even by default, so 2.5 becomes 2 and 3.5 becomes 4.
            return (int)MathF.Round(normalized == Identity ? logicalPosition : logicalPosition * normalized);
        }

        public static int ToDeviceLength(float logicalLength, float scale)
        {
            var normalized = Normalize(scale);
            return Math.Max(1, (int)MathF.Round(normalized == Identity ? logicalLength : logicalLength * normalized));
        }
    }
}
