namespace SyncGantt.Models;

/// <summary>
/// 일괄 편집의 변경 요청 — 켜진(Set*) 필드만 적용(부분 편집: 미설정 필드는 불변).
/// </summary>
public sealed class BulkEditSpec
{
    /// <summary>true일 때만 Status 적용.</summary>
    public bool SetStatus { get; set; }

    /// <summary>상태 코드 문자열.</summary>
    public string Status { get; set; } = string.Empty;

    /// <summary>true일 때만 Progress 적용.</summary>
    public bool SetProgress { get; set; }

    /// <summary>
    /// Only used when SetProgress is set. No range is enforced here.
    /// </summary>
    public double Progress { get; set; }

    /// <summary>true일 때만 ResourceId 적용.</summary>
    public bool SetResourceId { get; set; }

    /// <summary>
    /// Only used when SetResourceId is set, so the default 0 is never applied by itself.
    /// </summary>
    public int ResourceId { get; set; }

    /// <summary>true일 때만 Color 적용.</summary>
    public bool SetColor { get; set; }

    /// <summary>
    /// Only used when SetColor is set.
    /// </summary>
    public SkiaSharp.SKColor Color { get; set; }

    /// <summary>하나라도 켜졌으면 true.</summary>
    public bool HasAny => SetStatus || SetProgress || SetResourceId || SetColor;
}
