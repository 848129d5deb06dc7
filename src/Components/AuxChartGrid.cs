/*
 * Draws the background grid of an auxiliary chart row by walking timeline units from
 * FirstVisibleUnitStart, each unit ending where the next begins. The walk stops at ViewEnd or once
 * a unit starts past the row's right edge.
 */
using SkiaSharp;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;

namespace SyncGantt.Components;

/// <summary>
/// 補助チャート(利用率・負荷)の背景グリッド。
/// <para>
/// 表示領域左端の最初の単位境界から <c>ViewEnd</c> または行矩形の右端まで単位を走査し、
/// 各単位の開始位置に縦線、単位の幅だけ上辺の横線を描く。
/// </para>
/// </summary>
internal static class AuxChartGrid
{
    public static void DrawCellGrid(SKCanvas canvas, SKRect rowRect, AuxChartSyncState syncState, SKPaint verticalGridPaint, SKPaint topGridPaint)
    {
        ITimelineScale scale = syncState.Scale;
        int scrollX = syncState.ScrollX;
        double ppu = AuxChartProjection.GetPixelsPerUnit(syncState);

        for (DateTime unit = AuxChartProjection.FirstVisibleUnitStart(scale, ppu, scrollX); unit < scale.ViewEnd;)
        {
            float x = scale.DateToPixel(unit, rowRect.Left, ppu, scrollX);
            if (x > rowRect.Right)
            {
                break;
            }

            DateTime end = scale.GetUnitEndExclusive(unit);
            // A scale that returned an end not after the start would loop forever, so the walk
            // stops.
            if (end <= unit)
            {
                break;
            }

            // Units starting left of the row are not drawn but still advance the walk; the top
            // line is clipped at the row's right edge.
            if (x >= rowRect.Left)
            {
                canvas.DrawLine(x, rowRect.Top, x, rowRect.Bottom, verticalGridPaint);

                float headerEndX = scale.DateToPixel(end, rowRect.Left, ppu, scrollX);
                canvas.DrawLine(x, rowRect.Top, System.Math.Min(headerEndX, rowRect.Right), rowRect.Top, topGridPaint);
            }

            unit = end;
        }
    }
}
