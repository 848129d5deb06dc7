using SkiaSharp;


namespace SyncGantt.Models;

/// <summary>
/// 비근무 구간 세그먼트를 그리는 방식을 정하는 스타일 값.
/// </summary>
public readonly struct NonWorkingSegmentStyle
{
    /// <summary>
    /// 표시 방식.
    /// </summary>
    public NonWorkingDisplayMode DisplayMode { get; init; }

    /// <summary>
    /// 선·채우기 색.
    /// </summary>
    public SKColor Color { get; init; }

    /// <summary>
    /// 선 굵기.
    /// </summary>
    public float StrokeWidth { get; init; }

    /// <summary>
    /// 점선의 선 길이.
    /// </summary>
    public float DashLength { get; init; }

    /// <summary>
    /// 점선의 빈 간격.
    /// </summary>
    public float DashGap { get; init; }

    /// <summary>
    /// 불투명도. 0(투명)~255(불투명).
    /// </summary>
    public byte Alpha { get; init; }

    /// <summary>
    /// 행 높이에 대한 세그먼트 높이 비율.
    /// </summary>
    public float HeightRatio { get; init; }

    /// <summary>
    /// 점선 여부. <see cref="DashGap"/>과 <see cref="DashLength"/>가 모두 양수이면 점선이다.
    /// </summary>
    public bool IsDashed => DashGap > 0f && DashLength > 0f;

    /// <summary>
    /// A fresh value is built on every read. DisplayMode is None, so by default no segments are
    /// drawn until a mode is chosen. The 3/3 dash values make IsDashed true.
    /// </summary>
    public static NonWorkingSegmentStyle Default
    {
        get
        {
            return new NonWorkingSegmentStyle
            {
                DisplayMode = NonWorkingDisplayMode.None,
                Color = SKColor.Parse("#3D6BFF"),
                StrokeWidth = GanttConstants.NonWorkingSegmentStrokeWidth,
                DashLength = GanttConstants.NonWorkingSegmentDashLength,
                DashGap = GanttConstants.NonWorkingSegmentDashGap,
                Alpha = GanttConstants.NonWorkingSegmentAlpha,
                HeightRatio = 0.2f,
            };
        }
    }

}
