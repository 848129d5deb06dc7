using SyncGantt.Models;

namespace SyncGantt.Controls;

/// <summary>
/// 창 간 시간축이 같다는 약속의 구조적 키. 하나라도 다르면 동등성이 깨진다.
/// </summary>
internal readonly record struct ViewportFrameKey(
    int ScrollX,
    int PixelsPerUnit,
    ZoomLevel Level,
    int CanvasWidth);

/// <summary>
/// 스크롤 꼬리의 coalescing 표시 정책. 가능하면 같은 프레임에 표시하고,
/// 키가 같거나 차단·재진입일 때는 무효화한 뒤 다음 paint에서 흡수한다.
/// </summary>
internal sealed class ViewportFramePresenter
{
    /// <summary>
    /// 연속 즉시 표시 사이의 최소 간격(ms). 이보다 짧으면 무효화만 한다.
    /// </summary>
    internal const int MinPresentIntervalMs = 15;

    private readonly Func<ViewportFrameKey> _viewportProvider;
    private readonly Func<bool> _canPresentNow;
    private readonly Action _invalidateMain;
    private readonly Action _presentAllPanes;
    private readonly Func<long> _clockMs;

    private ViewportFrameKey? _lastPresentedKey;
    private long? _lastPresentAtMs;
    private bool _isPresenting;

    public ViewportFramePresenter(
        Func<ViewportFrameKey> viewportProvider,
        Func<bool> canPresentNow,
        Action invalidateMain,
        Action presentAllPanes,
        Func<long>? clockMs = null)
    {
        _viewportProvider = viewportProvider;
        _canPresentNow = canPresentNow;
        _invalidateMain = invalidateMain;
        _presentAllPanes = presentAllPanes;
        _clockMs = clockMs ?? (() => System.Diagnostics.Stopwatch.GetTimestamp() / (System.Diagnostics.Stopwatch.Frequency / 1000));
    }

    /// <summary>
    /// Presents all panes at once only when the key is new, presentation is allowed, nothing is
    /// already presenting, and at least 15 ms have passed; otherwise it only invalidates.
    /// </summary>
    public void PresentOrInvalidate()
    {
        var key = _viewportProvider();

        // The _isPresenting check stops a repaint from re-entering; an unchanged key is left for
        // the next paint.
        if (_isPresenting ||
            _lastPresentedKey == key ||
            !_canPresentNow())
        {
            _invalidateMain();
            return;
        }

        var now = _clockMs();
        if (_lastPresentAtMs is { } last && now - last < MinPresentIntervalMs)
        {
            _invalidateMain();
            return;
        }

        // Key and time are recorded before presenting, so a re-entrant call during the present
        // takes the invalidate path.
        _lastPresentedKey = key;
        _lastPresentAtMs = now;

        _isPresenting = true;
        try
        {
            _presentAllPanes();
        }
        finally
        {
            _isPresenting = false;
        }
    }
}
