namespace SyncGantt.Models;

public sealed class HumanResource
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// The histogram code that uses this value decides what it is compared with.
    /// </summary>
    public double Capacity { get; set; }
    /// <summary>
    /// 작업 구간 내내 차지하는 고정 수량.
    /// </summary>
    public double FixedQuantity { get; set; }
    public bool IsActive { get; set; } = true;
}
