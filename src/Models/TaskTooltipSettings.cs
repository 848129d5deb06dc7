using System;
using System.Collections.Generic;
using System.Linq;

namespace SyncGantt.Models;

/// <summary>
/// 작업 툴팁 표시 항목 한 줄의 설정.
/// </summary>
public sealed class TaskTooltipItem
{
    /// <summary>작업에서 값을 읽어 올 출처(<see cref="TaskCaptionSource"/> 재사용).</summary>
    public TaskCaptionSource Source { get; set; }

    /// <summary>표시 라벨(여러 줄일 때 값 앞에 붙는 접두). null이면 <see cref="TaskTooltipSettings.GetDefaultLabel"/> 사용.</summary>
    public string? Label { get; set; }

    /// <summary>표시 순서(작을수록 먼저).</summary>
    public int Order { get; set; }

    /// <summary>내용 형식 문자열(템플릿 모드). null 또는 빈 문자열이면 라벨:값 모드(폴백) 동작.
    /// 지원 토큰: {Name} {Status} {StartDate} {EndDate} {Progress} {Duration} {Priority} {Description} {EffortHours} {Mode} {WorkingDuration}</summary>
    public string? FormatTemplate { get; set; }

    /// <summary>툴팁에 표시할지 여부.</summary>
    public bool Visible { get; set; } = true;

    /// <summary>FormatTemplate이 있으면 템플릿 모드, 없으면 라벨:값 모드.</summary>
    public bool IsTemplateMode => !string.IsNullOrEmpty(FormatTemplate);

    /// <summary>
    /// Copies every field; the item holds only value types and strings, so this is a full
    /// independent copy.
    /// </summary>
    public TaskTooltipItem Clone() => new()
    {
        Source = Source,
        Label = Label,
        Order = Order,
        Visible = Visible,
        FormatTemplate = FormatTemplate,
    };
}

/// <summary>툴팁 설정과 값 해석기.</summary>
internal readonly record struct TaskTooltipRequest(
    TaskTooltipSettings Settings,
    Func<GanttTask, string> ContentResolver)
{
    /// <summary>
    /// Shortcut so callers test the flag without reaching into Settings.
    /// </summary>
    internal bool Enabled => Settings.Enabled;
}

/// <summary>
/// 작업 툴팁 설정 묶음.
/// 기본값은 작업명/시작일/종료일/진행률/상태/설명을 표시한다.
/// </summary>
public sealed class TaskTooltipSettings
{
    /// <summary>툴팁 표시 여부(false면 툴팁 미표시).</summary>
    public bool Enabled { get; set; } = true;

    /// <summary>항목 목록.</summary>
    public List<TaskTooltipItem> Items { get; set; } = new();

    /// <summary>
    /// 기본 툴팁 항목: 작업명/시작일/종료일/진행률/상태/설명 (Visible=true).
    /// </summary>
    public static TaskTooltipSettings Default => new()
    {
        Enabled = true,
        Items = new List<TaskTooltipItem>
        {
            new() { FormatTemplate = "작업명: {Name}",       Order = 0 },
            new() { FormatTemplate = "시작일: {StartDate}",  Order = 1 },
            new() { FormatTemplate = "종료일: {EndDate}",    Order = 2 },
            new() { FormatTemplate = "진행률: {Progress}%",  Order = 3 },
            new() { FormatTemplate = "상태: {Status}",       Order = 4 },
            new() { FormatTemplate = "설명: {Description}",  Order = 5 },
        },
    };

    /// <summary>각 <see cref="TaskCaptionSource"/>의 기본 표시 라벨.</summary>
    public static string GetDefaultLabel(TaskCaptionSource source) => source switch
    {
        TaskCaptionSource.Name => "작업명",
        TaskCaptionSource.Status => "상태",
        TaskCaptionSource.Progress => "진행률",
        TaskCaptionSource.StartDate => "시작일",
        TaskCaptionSource.EndDate => "종료일",
        TaskCaptionSource.Duration => "기간",
        TaskCaptionSource.Priority => "우선순위",
        TaskCaptionSource.Description => "설명",
        TaskCaptionSource.EffortHours => "공수",
        TaskCaptionSource.Mode => "모드",
        TaskCaptionSource.WorkingDuration => "작업 기간",
        _ => source.ToString(),
    };

    /// <summary>
    /// Items are cloned one by one so editing the copy's list or items never changes the original.
    /// </summary>
    public TaskTooltipSettings Clone() => new()
    {
        Enabled = Enabled,
        Items = Items.Select(i => i.Clone()).ToList(),
    };
}
