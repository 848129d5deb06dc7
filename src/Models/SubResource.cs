namespace SyncGantt.Models;

/// <summary>
/// 보조자원 한 건.
/// </summary>
public sealed class SubResource
{
    // 직렬화/바인딩 호환성을 위해 getter·setter를 auto property로 유지한다.
    public string Code { get; set; } = string.Empty;

    /// <summary>
    /// Empty string rather than null keeps display code free of null checks.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    public double Capacity { get; set; }

    /// <summary>
    /// New sub-resources count as active unless set otherwise.
    /// </summary>
    public bool IsActive { get; set; } = true;
}
