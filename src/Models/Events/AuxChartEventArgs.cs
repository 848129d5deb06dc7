/*
 * Carries two aux-chart notifications: the new height after a resize, and a series being shown or
 * hidden, identified by chart mode and series code.
 */
using SyncGantt.Controls;
using System.Windows.Forms;

namespace SyncGantt.Models.Events;

/// <summary>
/// 보조 차트 높이가 바뀌었을 때 발생하는 EventArgs.
/// </summary>
public sealed class AuxChartHeightChangedEventArgs : EventArgs
{
    public required int NewHeight { get; init; }
}

public sealed class AuxChartSeriesVisibilityChangedEventArgs : EventArgs
{
    public required AuxChartMode Mode { get; init; }

    public required string Code { get; init; }

    public required bool IsHidden { get; init; }
}
