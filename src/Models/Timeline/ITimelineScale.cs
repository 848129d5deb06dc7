namespace SyncGantt.Models.Timeline;

/// <summary>
/// A time axis: maps dates to unit positions and back for the current view and zoom level, and
/// gives the unit boundaries the header and grid step along.
/// </summary>
public interface ITimelineScale
{
    /// <summary>Start of the visible range; the origin of unit positions.</summary>
    DateTime ViewStart { get; }

    /// <summary>End of the visible range.</summary>
    DateTime ViewEnd { get; }

    /// <summary>Current zoom level.</summary>
    ZoomLevel Level { get; }

    /// <summary>Pixels per unit at the current zoom.</summary>
    int PixelsPerUnit { get; }

    /// <summary>Sets the visible range, zoom level and pixels per unit.</summary>
    void Update(DateTime viewStart, DateTime viewEnd, ZoomLevel level, int pixelsPerUnit);

    /// <summary>Unit position of a date, counted from <see cref="ViewStart"/>.</summary>
    double DateTimeToUnitPosition(DateTime dateTime);

    /// <summary>Date at a unit position.</summary>
    DateTime UnitPositionToDateTime(double position);

    /// <summary>Start of the unit that holds the date.</summary>
    DateTime GetUnitStart(DateTime dateTime);

    /// <summary>Exclusive end of the unit that holds the date (the next unit's start).</summary>
    DateTime GetUnitEndExclusive(DateTime dateTime);

    /// <summary>Non-working periods the scale knows of within the range.</summary>
    IReadOnlyList<(DateTime Start, DateTime End)> GetNonWorkingPeriods(DateTime rangeStart, DateTime rangeEnd);
}
