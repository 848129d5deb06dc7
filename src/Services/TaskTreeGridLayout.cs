using System.Drawing;
using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Work Breakdown Structure(WBS) 트리 그리드의 계층 들여쓰기와 글리프(▼/▶) 배치를 계산하는 순수 유틸리티.
/// O(1)·할당 없음. 스크롤 오프셋은 이미 cellBounds에 반영되어 있다고 가정한다.
/// </summary>
public static class TaskTreeGridLayout
{
    /// <summary>들여쓰기 픽셀 오프셋: Max(0, depth) * 16.</summary>
    public static int GetIndentOffset(int depth)
    {
        // Negative depths clamp to zero; depth 2 gives 32 px.
        return Math.Max(0, depth) * GanttConstants.TreeGridIndentWidth;
    }

    /// <summary>글리프(▼/▶) 영역: (Left + 6 + IndentOffset, Top + (Height - 9) / 2, 9, 9).</summary>
    public static Rectangle GetGlyphBounds(Rectangle cellBounds, int depth)
    {
        int x = cellBounds.Left + GanttConstants.TreeGridCellLeftPadding + GetIndentOffset(depth);
        // Centers the 9 px glyph: a 24 px row gives Top + 7.
        int y = cellBounds.Top + (cellBounds.Height - GanttConstants.TreeGridGlyphSize) / 2;
        return new Rectangle(x, y, GanttConstants.TreeGridGlyphSize, GanttConstants.TreeGridGlyphSize);
    }

    /// <summary>이름 텍스트 시작 X: GlyphBounds.Right + 4.</summary>
    public static int GetTextLeft(Rectangle cellBounds, int depth)
    {
        return GetGlyphBounds(cellBounds, depth).Right + GanttConstants.TreeGridGlyphTextGap;
    }

    /// <summary>주어진 점(location)이 글리프 영역 위에 있는지 판정한다 (요약 행 전용).</summary>
    public static bool HitTestGlyph(Rectangle cellBounds, int depth, Point location, bool isSummary)
    {
        if (!isSummary)
            return false;

        var glyph = GetGlyphBounds(cellBounds, depth);
        // The hit area is widened by 3 px per side, so a 15x15 square accepts clicks.
        glyph.Inflate(GanttConstants.TreeGridGlyphHitPadding, GanttConstants.TreeGridGlyphHitPadding);
        return glyph.Contains(location);
    }
}
