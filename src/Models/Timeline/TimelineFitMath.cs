/*
 * Chooses a zoom level and a pixels-per-unit value so that the measured content fits an available
 * width. For each level, it uses the caller's converter to get effective pixels and the caller's
 * measurer to get how many units the content spans. It then binary-searches for the largest base
 * pixel value in the level's configured range that still fits. The level with the widest fitting
 * span wins, and a non-positive width or no fitting level falls back to the first level at its
 * minimum pixels.
 */
namespace SyncGantt.Models.Timeline;

public static class TimelineFitMath
{
    /// <summary>
    /// Starts at Quarter and follows GetPreviousZoomLevel until it returns null.
    /// </summary>
    private static readonly ZoomLevel[] LevelsCoarseToFine = BuildLevelsCoarseToFine();

    public static FitRangeResult ComputeFit(
        int availableWidthPx,
        UnitSpanMeasurer measureUnitSpan,
        EffectivePixelsConverter toEffectivePixels)
    {
        if (availableWidthPx <= 0)
            return Fallback(measureUnitSpan, toEffectivePixels);

        bool found = false;
        var best = default(FitRangeResult);

        foreach (var level in LevelsCoarseToFine)
        {
            var range = TimelineZoomSettings.ZoomSettings[level];
            int baseMin = range.MinPixels;
            if (SpanPixels(level, baseMin, measureUnitSpan, toEffectivePixels) > availableWidthPx)
                continue;

            int low = baseMin;
            int high = range.MaxPixels;
            // The search assumes the span does not shrink as pixels grow; mid rounds up so that
            // setting low = mid always makes progress.
            while (low < high)
            {
                int mid = low + (high - low + 1) / 2;
                if (SpanPixels(level, mid, measureUnitSpan, toEffectivePixels) <= availableWidthPx)
                    low = mid;
                else
                    high = mid - 1;
            }

            double span = SpanPixels(level, low, measureUnitSpan, toEffectivePixels);
            // Using >= lets a later level in the list win a tie.
            if (!found || span >= best.SpanPixels)
            {
                best = new FitRangeResult(level, low, span, true);
                found = true;
            }
        }

        if (!found)
            return Fallback(measureUnitSpan, toEffectivePixels);
        return best;
    }

    private static FitRangeResult Fallback(
        UnitSpanMeasurer measureUnitSpan,
        EffectivePixelsConverter toEffectivePixels)
    {
        var level = LevelsCoarseToFine[0];
        int basePixels = TimelineZoomSettings.ZoomSettings[level].MinPixels;
        double span = SpanPixels(level, basePixels, measureUnitSpan, toEffectivePixels);
        // Marked false, unlike search results, which are marked true.
        return new FitRangeResult(level, basePixels, span, false);
    }

    private static double SpanPixels(
        ZoomLevel level,
        int basePixelsPerUnit,
        UnitSpanMeasurer measureUnitSpan,
        EffectivePixelsConverter toEffectivePixels)
    {
        // Effective pixels are kept at 1 or more and negative spans count as 0; for example, 10.5
        // units at 20 pixels give 210 pixels.
        int ppu = Math.Max(1, toEffectivePixels(level, basePixelsPerUnit));
        return Math.Max(0, measureUnitSpan(level, ppu)) * ppu;
    }

    private static ZoomLevel[] BuildLevelsCoarseToFine()
    {
        var list = new List<ZoomLevel> { ZoomLevel.Quarter };
        var cur = ZoomLevel.Quarter;
        while (true)
        {
            var prev = TimelineZoomSettings.GetPreviousZoomLevel(cur);
            if (prev is not { } p)
                break;
            list.Add(p);
            cur = p;
        }
        return list.ToArray();
    }

    public delegate double UnitSpanMeasurer(ZoomLevel level, int effectivePixelsPerUnit);

    public delegate int EffectivePixelsConverter(ZoomLevel level, int basePixelsPerUnit);
}
