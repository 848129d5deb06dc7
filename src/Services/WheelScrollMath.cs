using System;
using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Unit conversion from mouse-wheel deltas to logical scroll pixels.
/// </summary>
internal static class WheelScrollMath
{
    /// <summary>
    /// Converts a raw wheel delta to logical scroll pixels. A non-zero delta that rounds to
    /// zero pixels still moves by one pixel in its direction.
    /// </summary>
    /// <param name="wheelDelta">Raw wheel delta, 120 per notch.</param>
    /// <param name="stepPerNotchPx">Logical pixels per notch.</param>
    internal static int ToScrollDeltaPx(int wheelDelta, int stepPerNotchPx)
    {
        // A non-positive step size disables scrolling rather than reversing it.
        if (wheelDelta == 0 || stepPerNotchPx <= 0)
            return 0;

        // 120 units per notch: a delta of 120 with a step of 40 gives 40 px; a delta of 1 with a
        // step of 40 gives 0.33, which rounds to 0 and is then forced to 1 by the check below.
        var scaledPx = (int)Math.Round((double)wheelDelta * stepPerNotchPx / 120.0, MidpointRounding.AwayFromZero);
        if (scaledPx == 0)
            return Math.Sign(wheelDelta);
        return scaledPx;
    }

    /// <summary>
    /// Sign is flipped so a vertical wheel drives horizontal time scrolling the way a tilt wheel
    /// would.
    /// </summary>
    internal static int HorizontalDeltaFromVerticalWheel(int wheelDelta, int stepPerNotchPx)
    {
        // Wheel-up scrolls back in time (−offset).
        return -ToScrollDeltaPx(wheelDelta, stepPerNotchPx);
    }

    /// <summary>
    /// Tilt deltas keep their sign, unlike the vertical-wheel mapping above.
    /// </summary>
    internal static int HorizontalDeltaFromTiltWheel(int tiltDelta, int stepPerNotchPx)
    {
        return ToScrollDeltaPx(tiltDelta, stepPerNotchPx);
    }

    /// <summary>
    /// Wheel delta from a raw message <c>WParam</c> value: the signed 16-bit high word.
    /// </summary>
    internal static int DeltaFromWParam(long wParam) => unchecked((short)(wParam >> 16));
}
