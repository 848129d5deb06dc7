/*
 * Tracks whether zoom steps arrive in quick succession and raises Settled once after they stop.
 * Each step restarts a debounce timer, and a step that arrives while the timer is still pending
 * turns preview on. When the timer elapses, Settled is raised only if preview is on. A lone step
 * therefore never enters preview or raises Settled.
 */
namespace SyncGantt.Controls;

/// <summary>
/// ズーム操作の「プレビュー → 確定」状態機械。
///
/// 連続するズーム操作の最中はプレビュー状態を保ち、静穏期間が満了したら
/// <see cref="Settled"/> を 1 回だけ発行する。タイマーを差し替えられるため
/// 発行回数・順序を検証できる。
///
/// 呼出側は <see cref="BeginOperation"/>/<see cref="EndOperation"/> で 1 操作を
/// 囲むことができ、その内側での複数回の <see cref="RegisterZoomStep"/> は 1 回として扱う。
/// </summary>
internal sealed class ZoomPreviewCoordinator : System.IDisposable
{
    private readonly IZoomDebounceTimer _timer;
    private bool _previewActive;
    private int _operationDepth;
    /// <summary>
    /// Set by the first step inside an operation, so later steps in that operation neither restart
    /// the timer nor change preview.
    /// </summary>
    private bool _stepRegisteredInOperation;

    public ZoomPreviewCoordinator(int settleDebounceMs)
        : this(() => new WinFormsZoomDebounceTimer(settleDebounceMs))
    {
    }

    public ZoomPreviewCoordinator(System.Func<IZoomDebounceTimer> timerFactory)
    {
        _timer = timerFactory();
        _timer.Elapsed += OnElapsed;
    }

    /// <summary>プレビュー状態か(静穏期間の発火までがプレビュー)。</summary>
    public bool IsPreviewActive => _previewActive;

    /// <summary>静穏期間の発火で発行する(プレビュー状態のとき・1 回だけ)。</summary>
    public event System.Action? Settled;

    /// <summary>
    /// 1 操作の始まり。入れ子にできる。
    /// </summary>
    public void BeginOperation()
    {
        _operationDepth++;
    }

    public void EndOperation()
    {
        // An EndOperation without a matching BeginOperation is ignored, keeping the depth at zero
        // or above.
        if (_operationDepth == 0)
        {
            return;
        }

        if (--_operationDepth == 0)
        {
            _stepRegisteredInOperation = false;
        }
    }

    /// <summary>
    /// ズームが実際に値を変更したときに呼ぶ。静穏期間を再始動し、
    /// 直前のステップの静穏期間中だったか(プレビューに加わったか)を返す。
    /// 操作の内側で 2 回目以降の呼出は現在のプレビュー状態を返すだけ。
    /// </summary>
    public bool RegisterZoomStep()
    {
        if (_operationDepth > 0 && _stepRegisteredInOperation)
        {
            return _previewActive;
        }

        // Pending is read before Restart, because Restart makes the timer pending. Example: the
        // first step returns false; a second step before the timer fires returns true and starts
        // preview.
        bool joined = _timer.IsPending;
        _timer.Restart();
        if (_operationDepth > 0)
        {
            _stepRegisteredInOperation = true;
        }

        if (joined)
        {
            _previewActive = true;
        }

        return joined;
    }

    public void Cancel()
    {
        // Stops the timer and drops preview without raising Settled.
        _timer.Stop();
        _previewActive = false;
        _stepRegisteredInOperation = false;
    }

    private void OnElapsed()
    {
        // The timer is stopped first because a WinForms timer keeps ticking until stopped.
        _timer.Stop();
        if (!_previewActive)
        {
            return;
        }

        _previewActive = false;
        Settled?.Invoke();
    }

    public void Dispose()
    {
        _timer.Elapsed -= OnElapsed;
        _timer.Dispose();
    }
}

/// <summary>
/// <see cref="ZoomPreviewCoordinator"/> の静穏期間タイマー。
/// 既定実装は WinForms タイマー、状態機械の単体テストではフェイクを注入する。
/// </summary>
internal interface IZoomDebounceTimer : System.IDisposable
{
    event System.Action Elapsed;

    bool IsPending { get; }

    void Restart();

    void Stop();
}

internal sealed class WinFormsZoomDebounceTimer : IZoomDebounceTimer
{
    private readonly System.Windows.Forms.Timer _timer;

    public WinFormsZoomDebounceTimer(int intervalMs)
    {
        _timer = new System.Windows.Forms.Timer { Interval = intervalMs };
        _timer.Tick += OnTick;
    }

    public bool IsPending => _timer.Enabled;

    public event System.Action? Elapsed;

    public void Restart()
    {
        // Stopping before starting makes the full interval count again from now.
        _timer.Stop();
        _timer.Start();
    }

    public void Stop()
    {
        _timer.Stop();
    }

    private void OnTick(object? sender, System.EventArgs e)
    {
        Elapsed?.Invoke();
    }

    public void Dispose()
    {
        _timer.Tick -= OnTick;
        _timer.Dispose();
    }
}
