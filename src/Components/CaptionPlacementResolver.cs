using SyncGantt.Models;

namespace SyncGantt.Components;

/// <summary>
/// คำนวณ <see cref="TaskCaptionPlacement"/> จริงของ caption งาน
/// (override ของงานมาก่อน แล้วจึงใช้ค่า global)
/// </summary>
internal static class CaptionPlacementResolver
{
    /// <summary>ผลลัพธ์: ตำแหน่ง + flag บอกว่ามาจาก narrow-bar fallback</summary>
    internal readonly record struct CaptionPlacementDecision(
        TaskCaptionPlacement Placement,
        bool FromNarrowBarFallback)
    {
        internal bool IsInside => Placement == TaskCaptionPlacement.Inside;
    }

    /// <summary>แปลงค่าที่ผู้ใช้เลือกเป็น placement ที่ใช้วางจริง</summary>
    internal static CaptionPlacementDecision Resolve(
        GanttTask task,
        TaskCaptionSettings globalSettings,
        float barWidth)
    {
        // A task override replaces the whole global settings object, including NarrowBar, rather
        // than single fields.
        var settings = task.CaptionOverride ?? globalSettings;
        var userChoice = settings.Placement;

        // milestone ไม่มีพื้นที่ภายใน จึงวางด้านขวาแทน
        if (task.IsMilestoneEffective && userChoice == TaskCaptionPlacement.Inside)
            return new CaptionPlacementDecision(TaskCaptionPlacement.OutsideRight, false);

        // Any outside placement is returned as chosen. The narrow-bar check applies only to
        // Inside.
        if (userChoice != TaskCaptionPlacement.Inside)
            return new CaptionPlacementDecision(userChoice, false);

        var nb = settings.NarrowBar;
        // The test is inclusive, so a width equal to MinInsideWidthPx already falls back. The
        // result is flagged so callers can tell it apart from a user choice.
        if (nb.Enabled && barWidth <= nb.MinInsideWidthPx)
            return new CaptionPlacementDecision(nb.EffectivePreferredSide, true);

        return new CaptionPlacementDecision(TaskCaptionPlacement.Inside, false);
    }

    /// <summary>
    /// true เมื่อ caption อาจถูกย้ายออกนอก bar เพราะ bar แคบ (narrow-bar fallback เปิดอยู่)
    /// </summary>
    internal static bool MayFallBackOutside(TaskCaptionSettings? settings)
        => settings?.NarrowBar?.Enabled == true;
}
