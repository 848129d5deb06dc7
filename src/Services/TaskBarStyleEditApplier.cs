using System.Collections.Generic;
using SkiaSharp;
using SyncGantt.Components;
using SyncGantt.Controls;
using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// 퀵스타일 모달의 초안을 작업에 반영하는 컨트롤 입력 계약.
/// 컨텍스트 구성(상속값=유효색 해석)·변경 판정(초안 vs 표준)의 두 지점을 화면에서 분리해
/// 가시 표시값과 저장값의 어긋남을 방지하고 보존 판정을 테스트로 고정함
/// </summary>
internal static class TaskBarStyleEditApplier
{
    /// <summary>
    /// 모달 초안 → 작업 표준(스타일/모드)·삼분색 변경 판정. 변경이 없는 영역은 false.
    /// 상속값 그대로의 초안은 저장·갱신하지 않음 — 외부 주입 전역 팔레트가 뒤늦게 도착해도
    /// 사용자에게 의미 없는 오버라이드가 박제되지 않게 하는 가드
    /// </summary>
    internal sealed record ChangeSet(
        bool StyleChanged, bool StyleCleared, bool ModeChanged,
        bool BodyChanged, bool ProgressChanged, bool StripeChanged)
    {
        /// <summary>어떤 영역이든 변경됐는지</summary>
        public bool Any => StyleChanged || StyleCleared || ModeChanged
            || BodyChanged || ProgressChanged || StripeChanged;
    }

    /// <summary>
    /// 모달 컨텍스트 구성 — ▶스타일 초안은 유효(상속)값으로 시작(색 변경 없이 열고 닫아도
    /// Diff에 변경 없음), ▶modeOverride는 명시된 경우만.
    /// 이 기준값은 ChangeSet 판정의 "상속 유지" 기준과 항상 같은 컬러링 경로(대표 작업)로 계산됨
    /// </summary>
    internal static TaskBarStyleEditContext BuildContext(
        GanttTask? primary, TaskBarStyle globalStyle, BarFillMode globalMode, int targetCount = 1,
        ProgressBarLayout? progressLayout = null)
    {
        // With no task, the dialog opens on the global style with fixed preview colors, all three
        // colors marked automatic, and a target count of 0.
        if (primary == null)
            return new TaskBarStyleEditContext(
                globalStyle, null, globalMode, SKColor.Parse("#3D6BFF"),
                true, SKColor.Parse("#1F43BE"), true, SKColor.Parse("#3D6BFF"), true,
                IsTaskScope: false,
                GlobalStyle: globalStyle,
                HasStyleOverride: false,
                StateName: "기본",
                TargetCount: 0,
                PrimaryTaskName: null,
                GlobalProgressLayout: progressLayout);

        return new TaskBarStyleEditContext(
            primary.BarStyleOverride ?? globalStyle,
            primary.BarFillModeOverride,
            globalMode,
            TaskBarPaintingPipeline.ResolveBodyColor(primary),
            !primary.BarColor.HasValue,
            TaskBarPaintingPipeline.ResolveProgressColor(primary),
            !primary.ProgressColor.HasValue,
            TaskBarPaintingPipeline.ResolveAccentStripeColor(primary),
            !primary.AccentStripeColor.HasValue,
            IsTaskScope: true,
            GlobalStyle: globalStyle,
            HasStyleOverride: primary.BarStyleOverride != null,
            StateName: TaskBarStatePresets.GetStateDisplayName(TaskBarStatePresets.DeriveState(primary)),
            TargetCount: targetCount,
            PrimaryTaskName: primary.Name,
            GlobalProgressLayout: progressLayout);
    }

    /// <summary>
    /// 변경 판정 — 삼분색은 "자동→직접", "직접→자동(상태 기본 복귀)", "색 변경" 모두 변경으로 잡음.
    /// ▶글로벌 작업바 스타일을 상속(표준)으로 보고 비교 — 상속값 그대로(리베이스 포함)면
    /// 변경 없음으로 판정. resetStyleToGlobal + 이미 null(상속 중)이면 변경 없음
    /// </summary>
    internal static ChangeSet Diff(TaskBarStyleEditContext context, TaskBarStyleEditResult result)
    {
        // When the context has no global style, its own starting style is used as the standard to
        // compare against.
        var standard = context.GlobalStyle ?? context.Style;
        // A reset counts only if the resulting style really equals the standard. The override is
        // then cleared only if one existed, so resetting a task that already inherits changes
        // nothing.
        bool standardApplied = result.ResetStyleToGlobal && result.Style.ValueEquals(standard);
        bool styleChanged = !standardApplied && !result.Style.ValueEquals(context.Style);
        bool styleCleared = standardApplied && context.HasStyleOverride;
        // Mode is compared with the stored override and not with the effective mode, so choosing
        // explicitly the value that is already inherited still records an override.
        bool modeChanged = result.Mode != context.ModeOverride;

        return new ChangeSet(
            styleChanged, styleCleared, modeChanged,
            ColorEditChanged(context.BodyAuto, context.BodyColor, result.BodyColor),
            ColorEditChanged(context.ProgressAuto, context.ProgressColor, result.ProgressColor),
            ColorEditChanged(context.StripeAuto, context.StripeColor, result.StripeColor));
    }

    /// <summary>
    /// 변경을 대상 전부에 반영하는 단일 진입점. 변경 없음이면 no-op(false)
    /// </summary>
    internal static bool ApplyToTasks(IReadOnlyList<GanttTask> targets, TaskBarStyleEditContext context,
        TaskBarStyleEditResult result)
    {
        var changes = Diff(context, result);
        // When nothing changed, tasks are not touched at all, so inherited values never become
        // stored overrides.
        if (!changes.Any) return false;

        foreach (var task in targets)
        {
            if (changes.StyleCleared)
                task.BarStyleOverride = null;
            else if (changes.StyleChanged)
                task.BarStyleOverride = result.Style.Clone();
            if (changes.ModeChanged)
                task.BarFillModeOverride = result.Mode;
            if (changes.BodyChanged)
                task.BarColor = result.BodyColor;
            if (changes.ProgressChanged)
                task.ProgressColor = result.ProgressColor;
            if (changes.StripeChanged)
                task.AccentStripeColor = result.StripeColor;
        }

        return true;
    }

    /// <summary>
    /// 삼분색 1칸 변경 판정: 자동(표준) 선택은 초기가 직접일 때만 변경,
    /// 초기 자동에서 직접 고르면 자동값과 같은 값이어도 변경,
    /// 초기 직접이면 값이 바뀔 때만 변경
    /// </summary>
    private static bool ColorEditChanged(bool wasAuto, SKColor initial, SKColor? edited)
    {
        if (edited is null) return !wasAuto;   // 표준 복귀(자동 기본으로 되돌리기) = 초기 직접일 때만 변경
        if (wasAuto) return true;   // 초기 자동에서 자동값과 같은 값도 변경
        return edited.Value != initial;   // 초기 직접: 값이 바뀔 때만 변경
    }
}
