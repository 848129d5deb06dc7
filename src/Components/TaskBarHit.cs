using SkiaSharp;

namespace SyncGantt.Components
{
    /// <summary>
    /// 작업 막대의 히트 기하.
    ///
    /// <para><see cref="ToggleRect"/>는 확장/축소 토글의 히트 판정 사각형이며, 토글이 없으면 빈 사각형이다.</para>
    /// </summary>
    internal readonly record struct TaskBarHit(int TaskId, int RowKey, SKRect Rect, SKRect ToggleRect)
    {
        /// <summary>
        /// Requires a positive width and height, so SKRect.Empty, and any collapsed or inverted
        /// rect, means no toggle.
        /// </summary>
        public bool HasToggle => ToggleRect.Width > 0 && ToggleRect.Height > 0;

        /// <summary>사본을 (dx, dy)만큼 평행 이동한다. 토글 사각형은 있을 때만 움직인다.</summary>
        public TaskBarHit Translate(float dx, float dy) => this with
        {
            Rect = SKRect.Create(Rect.Left + dx, Rect.Top + dy, Rect.Width, Rect.Height),
            ToggleRect = HasToggle
                ? SKRect.Create(ToggleRect.Left + dx, ToggleRect.Top + dy, ToggleRect.Width, ToggleRect.Height)
                : ToggleRect,
        };
    }
}
