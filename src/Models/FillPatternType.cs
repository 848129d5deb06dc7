/*
 * Enumerates task bar body fills: none, solid, line and shape textures, gradients, or an image.
 */
namespace SyncGantt.Models;

/// <summary>Fill pattern of a task bar body.</summary>
public enum FillPatternType
{
    /// <summary>
    /// None is value 0, so an unset pattern reads as None.
    /// </summary>
    None,
    Solid,
    HorizontalStripe,
    VerticalStripe,
    DiagonalStripeDown,
    DiagonalStripeUp,
    Grid,
    Checker,
    Dot,
    Hatching,
    CrossHatching,
    Zigzag,
    Diamond,
    Wave,
    HorizontalGradient,
    VerticalGradient,
    Gradient,
    Image,
}
