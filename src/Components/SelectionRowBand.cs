/*
 * Maps a bar's vertical centre to the screen-space band of the row it sits in. It uses uniform row
 * heights when no layouts are given, and otherwise looks the row up in per-row layouts with the
 * scroll offset applied.
 */
using System;
using System.Collections.Generic;
using SyncGantt.Services;

namespace SyncGantt.Components
{
    /// <summary>
    /// 選択行の背景を TaskRow ビューポートの「行境界」に合わせるための Y 範囲。
    /// </summary>
    internal readonly record struct SelectionRowBand(float Top, float Height);

    /// <summary>
    /// 選択行バンドの算出（純関数。行レイアウトは引数で受け取る）。
    /// ViewportBottom で切らず、スクロール後の行帯を返す。
    /// </summary>
    internal static class SelectionRowBandMath
    {
        public static SelectionRowBand Resolve(
            float barMidY,
            int viewportTop,
            int rowHeight,
            int scrollY,
            IReadOnlyList<RowLayoutInfo>? rowLayouts)
        {
            // Guards the divisions and row lookups below against a zero or negative height.
            int rh = Math.Max(1, rowHeight);

            if (rowLayouts == null || rowLayouts.Count <= 0)
            {
                // Example: viewportTop 100, rh 20, midY 155 gives row 2 and band top 140. This
                // branch ignores scrollY.
                float row = (float)Math.Floor((barMidY - viewportTop) / rh);
                return new SelectionRowBand(viewportTop + row * rh, rh);
            }

            // Converts to content coordinates so the per-row layout lookup sees unscrolled
            // positions.
            int logicalY = (int)Math.Floor(barMidY - viewportTop) + scrollY;
            int idx = VerticalScrollSnapMath.RowIndexAt(logicalY, rh, rowLayouts);
            int top = VerticalScrollSnapMath.RowTopAt(idx, rh, rowLayouts);
            int currentHeight = rowLayouts[idx].RowHeight;
            // A row whose layout height is zero or less takes the default height.
            int height = currentHeight > 0 ? currentHeight : rh;
            // Subtracting scrollY converts back to screen space; the band is not trimmed to the
            // viewport bottom.
            return new SelectionRowBand(viewportTop + top - scrollY, height);
        }
    }
}
