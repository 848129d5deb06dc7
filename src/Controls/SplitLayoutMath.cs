using System.Windows.Forms;

namespace SyncGantt.Controls;

/// <summary>
/// 그리드/차트 <see cref="SplitContainer"/>의 분할 좌표 산식.
/// 양 끝 최소 폭을 <see cref="SplitContainer.Panel1MinSize"/>·<see cref="SplitContainer.Panel2MinSize"/>와
/// <see cref="SplitContainer.SplitterWidth"/>로 보장하고, 복원·저장을 비율(Panel1 몫)로 왕복한다.
/// WinForms 의존 없는 순수 계산이다.
/// </summary>
public static class SplitLayoutMath
{
    /// <summary>Panel1 몫(0~1) → <see cref="SplitContainer.SplitterDistance"/>(px).</summary>
    public static int RatioToSplitterDistance(double ratio, int totalWidth, int panel1Min, int panel2Min, int splitterWidth)
    {
        // Example: a ratio of 0.333 with a width of 1000 gives 333, and a ratio outside 0 to 1 is
        // clamped first.
        int desired = (int)Math.Round(Math.Clamp(ratio, 0d, 1d) * totalWidth, MidpointRounding.AwayFromZero);
        int maxDistance = totalWidth - panel2Min - splitterWidth;
        // When the width is too small, maxDistance falls below panel1Min. Keeping the upper bound
        // at least panel1Min keeps Math.Clamp valid, since it throws when min exceeds max.
        // Example: total 300, panel2Min 250, splitter 4 gives max 46; with panel1Min 100, the
        // result is 100.
        int effectiveMaxDistance = Math.Max(panel1Min, maxDistance);
        return Math.Clamp(desired, panel1Min, effectiveMaxDistance);
    }

    /// <summary>
    /// 현재 <paramref name="splitterDistance"/> → Panel1 몫(0~1). <paramref name="totalWidth"/>&lt;=0이면 0.
    /// </summary>
    public static double SplitterDistanceToRatio(int splitterDistance, int totalWidth)
    {
        if (totalWidth <= 0) return 0d;
        return Math.Clamp((double)splitterDistance / totalWidth, 0d, 1d);
    }

    /// <summary>
    /// Panel1(왼쪽) 목표 픽셀값을 양 끝 최소 폭 범위로 클램프한다.
    /// 가용 폭 상한(<c>totalLength - Panel2Min - SplitterWidth</c>)이 Panel1 최소보다 작으면 <c>null</c>.
    /// </summary>
    public static int? ClampPanel1Distance(int desired, int totalLength, int panel1Min, int panel2Min, int splitterWidth)
    {
        int maxDistance = totalLength - panel2Min - splitterWidth;
        // Unlike RatioToSplitterDistance, this returns null instead of forcing panel1Min.
        if (maxDistance < panel1Min) return null;
        return Math.Clamp(desired, panel1Min, maxDistance);
    }

    /// <summary>
    /// Panel2(간트) 목표 픽셀값을 Panel1 픽셀값으로 환산해 클램프한다.
    /// </summary>
    public static int? ClampPanel2Distance(int desiredPanel2Width, int totalLength, int panel1Min, int panel2Min, int splitterWidth)
        => ClampPanel1Distance(totalLength - splitterWidth - desiredPanel2Width, totalLength, panel1Min, panel2Min, splitterWidth);

    /// <summary>
    /// 왼쪽 패널 거리 결정 — 명시 비율 우선, 없으면 사용자 폭, 그도 없으면 기본 폭.
    /// 셋 다 <see cref="ClampPanel1Distance"/>를 거치므로 가용 폭이 모자라면 <c>null</c>이다.
    /// </summary>
    public static int? ResolveLeftPanelDistance(double? explicitRatio, int? userWidth, int defaultWidth, int totalWidth, int panel1Min, int panel2Min, int splitterWidth)
        => ResolveLeftPanelDistance(explicitRatio, userWidth, defaultWidth, totalWidth, panel1Min, panel2Min, splitterWidth, null);

    /// <inheritdoc cref="ResolveLeftPanelDistance(double?,int?,int,int,int,int,int)"/>
    public static int? ResolveLeftPanelDistance(double? explicitRatio, int? userWidth, int defaultWidth, int totalWidth, int panel1Min, int panel2Min, int splitterWidth, int? maxLeftWidth)
    {
        int desired;
        if (explicitRatio is { } ratio)
        {
            desired = (int)Math.Round(Math.Clamp(ratio, 0d, 1d) * totalWidth, MidpointRounding.AwayFromZero);
        }
        else
        {
            desired = userWidth ?? defaultWidth;
            if (maxLeftWidth is { } cap)
            {
                // 사용자·기본 폭이 상한보다 넓으면 상한으로 줄인다(단 panel1Min 아래로는 내리지 않는다).
                desired = Math.Min(desired, Math.Max(panel1Min, cap));
            }
        }
        return ClampPanel1Distance(desired, totalWidth, panel1Min, panel2Min, splitterWidth);
    }
}
