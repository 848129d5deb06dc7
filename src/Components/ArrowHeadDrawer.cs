/*
 * Draws a triangular arrow head with its tip at the given point, pointing along the direction
 * vector. The vector is normalised, so only its angle matters. Open style draws with the stroke
 * paint when one is given; every other drawn style uses the fill paint.
 */
using SkiaSharp;
using SyncGantt.Models;

namespace SyncGantt.Components;

internal static class ArrowHeadDrawer
{
    public static void Draw(SKCanvas canvas, float tipX, float tipY, float dirX, float dirY, float arrowSize, ArrowHeadStyle style, SKPaint fillPaint, SKPaint? strokePaint = null)
    {
        if (style == ArrowHeadStyle.None)
        {
            return;
        }

        float len = System.MathF.Sqrt(dirX * dirX + dirY * dirY);
        // A near-zero vector cannot be normalised, so the head falls back to pointing left (-1,
        // 0).
        if (len < 0.001f)
        {
            dirX = -1f;
            dirY = 0f;
            len = 1f;
        }

        float ux = dirX / len;
        float uy = dirY / len;
        float px = -uy;
        float py = ux;

        // Example: tip (100, 50), direction (1, 0) and size 10 give a base centre of (90, 50) and
        // base corners at (90, 55) and (90, 45).
        float baseCenterX = tipX - ux * arrowSize;
        float baseCenterY = tipY - uy * arrowSize;

        using var path = new SKPath();
        path.MoveTo(tipX, tipY);
        path.LineTo(baseCenterX + px * arrowSize * 0.5f, baseCenterY + py * arrowSize * 0.5f);
        path.LineTo(baseCenterX - px * arrowSize * 0.5f, baseCenterY - py * arrowSize * 0.5f);
        path.Close();

        var paintToUse = (style == ArrowHeadStyle.Open && strokePaint != null) ? strokePaint : fillPaint;
        canvas.DrawPath(path, paintToUse);
    }
}
