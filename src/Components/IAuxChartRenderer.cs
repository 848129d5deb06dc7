using SkiaSharp;
using SyncGantt.Models;

namespace SyncGantt.Components;

public interface IAuxChartRenderer : IDisposable
{
    void Render(SKCanvas canvas, SKRect viewport, AuxChartSyncState syncState, int scrollY);

    int GetContentHeight(AuxChartSyncState syncState);

    string? GetTooltipText(int x, int y, AuxChartSyncState syncState, int scrollY);

    void InvalidateData();

    /// <summary>
    /// 비근무시간 음영을 렌더러가 직접 그리는지 여부.
    /// true면 호스트가 공용 비근무시간 음영을 이 레인에 겹치지 않는다.
    /// </summary>
    bool DrawsOwnNonWorkingBackground { get; }
}
