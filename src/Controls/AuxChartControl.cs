using SkiaSharp;
using SkiaSharp.Views.Desktop;
using SyncGantt.Components;
using SyncGantt.Models;
using SyncGantt.Services;
using SyncGantt.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SyncGantt.Controls;

/// <summary>
/// 보조차트 영역의 UserControl.
/// SKControl(네이티브 SkiaSharp 캔버스) 기반으로 IAuxChartRenderer 플러그인 구조를 통해
/// 리소스 부하/S-Curve/사용량 그리드 등의 차트를 그립니다.
///
/// <para>
/// <b>성능 설계</b>: 배경/격자/시리즈를 그리는 "베이스 레이어"를 재사용 비트맵에 그려 두고,
/// 프레임마다 그 비트맵을 스크롤 위치에 맞춰 블릿합니다.
/// </para>
/// </summary>
internal sealed class AuxChartControl : UserControl
{
    private IAuxChartRenderer? _activeRenderer;
    private AuxChartSyncState _syncState = new();
    private int _scrollY = 0;
    private float _scaleFactor = 1.0f;

    // ── 베이스 레이어 캐시 ──
    private SKBitmap? _baseLayerBitmap;
    private bool _contentDirty = true; // true면 비트맵을 다시 그림
    private int _bufferOriginX;        // 비트맵 [0] = 가상 로직 X 좌표
    private AuxBaseLayerKey? _renderedKey; // 마지막 렌더 시점의 콘텐츠 키(회전 판정용)

    // ── 툴팁 ──
    private readonly GanttToolTip _toolTip;
    /// <summary>마지막으로 표시한 툴팁 문구 — 같은 문구에 대한 Show 재호출을 생략합니다.</summary>
    private string? _lastTooltipText;
    /// <summary>마지막 툴팁 표시 위치 — 아주 경미한 좌표 변화는 재표시하지 않도록 합니다.</summary>
    private Point _lastTooltipPos;
    private ChartColorTheme? _colorTheme;

    // ── 눈금선 ──
    internal IReadOnlyList<GuideLine> GuideLines { get; set; } = Array.Empty<GuideLine>();
    internal bool ShowGuideLines { get; set; } = true;
    private GuideLineRenderer? _guideLineRenderer;
    // 렌더러 생성 전에 ApplyGuideLineFont 로 받은 폰트를 보관했다가
    // EnsureGuideLineRenderer 에서 렌더러를 만들 때 한 번 적용한다.
    private ResolvedFontStyle? _pendingGuideLineFont;

    // ── 보조차트 우측 폭 여분(메인 작업창 우측 칼럼 폭 일치) ──
    private int _rightGutterWidth = 0;

    // ── 디자이너 컨트롤 ──
    private IContainer? components;
    private SKControl AuxCanvas;
    private VScrollBar AuxVScrollBar;
    private Panel RightGutterSpacer;

    private static readonly DayStyleSettings DefaultDayStyles = new DayStyleSettings();

    /// <summary>
    /// 비작업 구간(비작업 요일/휴일) 배경 그리기 토글.
    /// 기본값 true — 범용 Gantt+Aux 구조이므로 기본 동작은 그대로 유지합니다.
    /// 호스트가 직접 배경을 그리는 경우 false 로 끕니다.
    /// </summary>
    public bool DrawNonWorkingBackgroundEnabled { get; set; } = true;

    /// <summary>비작업 구간 배경(요일 무늬/휴일 짙은 띠) 렌더러(그림 캐시 포함).</summary>
    private readonly AuxNonWorkingBackgroundRenderer _nonWorkingBackground = new();

    public AuxChartControl()
    {
        InitializeComponent();

        // SystemColors.Info(노란 말풍선) 대신 얕은 회색 — 캔버스 흰 배경과 톤을 맞춥니다.
        _toolTip = new GanttToolTip()
        {
            InitialDelay = GanttConstants.TooltipInitialDelay,
            ReshowDelay = GanttConstants.TooltipReshowDelay,
            AutoPopDelay = GanttConstants.TooltipAutoPopDelay,
            ShowAlways = true,
            UseAnimation = false,
            UseFading = false,
        };

        AuxCanvas.PaintSurface += AuxCanvas_PaintSurface;
        AuxCanvas.MouseDown += (_, e) => CanvasMouseDown?.Invoke(e);
        AuxCanvas.MouseMove += AuxCanvas_MouseMove;
        AuxCanvas.MouseLeave += AuxCanvas_MouseLeave;
        AuxCanvas.MouseWheel += AuxCanvas_MouseWheel;
        AuxVScrollBar.Scroll += AuxVScrollBar_Scroll;
    }

    // ==================================================================
    //  외부 통신용 이벤트
    // ==================================================================

    public event Action<int>? ScrollYChanged;

    /// <summary>캔버스에 마우스 버튼이 눌렸을 때 발생합니다(항목 클릭 톱니/±버튼 처리용).</summary>
    public event Action<MouseEventArgs>? CanvasMouseDown;

    /// <summary>
    /// 보조차트가 스스로 스크롤하지 않은 캔버스 휠 이벤트
    /// (호스트 소유 제스처이거나 수직 스크롤바가 없을 때).
    /// </summary>
    public event Action<MouseEventArgs>? UnhandledMouseWheel;

    /// <summary>휠 제스처를 호스트가 소유하는지 판정하는 provider. null이면 Ctrl/Shift 조합으로 판정합니다.</summary>
    internal Func<bool>? IsHostOwnedWheelGesture { get; set; }

    public int ScrollY => _scrollY;
    public IAuxChartRenderer? ActiveRenderer
    {
        get => _activeRenderer;
        // A new renderer gets the current theme before the base layer is invalidated, so its first
        // paint already uses the right colors.
        set { _activeRenderer = value; if (_colorTheme is not null) (value as IAuxThemeClient)?.ApplyTheme(_colorTheme); InvalidateBaseLayer(); }
    }

    /// <summary>차트 색상 테마를 적용합니다.</summary>
    internal ChartColorTheme? ColorTheme
    {
        get => _colorTheme;
        set
        {
            _colorTheme = value;
            // A null theme is stored without invalidating, so the last drawn colors stay until the
            // next rebuild, which then falls back to DefaultDayStyles.
            if (value is null) return;
            // 테마(휴일/비작업 색 포함)가 바뀌면 캐시된 배경 그림을 버립니다.
            _nonWorkingBackground.InvalidateCache();
            (_activeRenderer as IAuxThemeClient)?.ApplyTheme(value);
            InvalidateBaseLayer();
        }
    }

    /// <summary>베이스 레이어(배경/격자/시리즈)를 다음 페인트에서 다시 그리도록 표시합니다.</summary>
    internal void InvalidateBaseLayer()
    {
        _contentDirty = true;
        AuxCanvas.Invalidate();
    }

    /// <summary>
    /// 눈금선 텍스트 폰트를 적용합니다.
    /// 눈금선 렌더러가 아직 없으면 폰트를 보류했다가 렌더러 생성 시 한 번 적용합니다.
    /// </summary>
    internal void ApplyGuideLineFont(in ResolvedFontStyle resolved)
    {
        // The font is held until the renderer is created lazily on the first guide-line draw; a
        // later font always replaces the held one.
        if (_guideLineRenderer is not null)
            _guideLineRenderer.ApplyFont(in resolved);
        else
            _pendingGuideLineFont = resolved;
    }

    public AuxChartSyncState SyncState
    {
        get => _syncState;
        set
        {
            // A null value is replaced by an empty state so that later code can read _syncState
            // without null checks; the content is only marked dirty when a different instance
            // arrives, so setting the same object again only repaints.
            var next = value ?? new AuxChartSyncState();
            if (!ReferenceEquals(_syncState, next))
                _contentDirty = true;
            _syncState = next;
            AuxCanvas.Invalidate();
        }
    }

    /// <summary>
    /// 차트를 다시 그립니다.
    /// dataChanged가 true면 렌더러의 내부 데이터 캐시도 무효화합니다.
    /// </summary>
    public void InvalidateChart(bool dataChanged = false)
    {
        if (dataChanged)
        {
            _activeRenderer?.InvalidateData();
            // Data changes can change holidays and non-working days, so the cached background
            // picture is dropped together with the renderer data.
            _nonWorkingBackground.InvalidateCache();
            _contentDirty = true;
        }
        AuxCanvas.Invalidate();
    }

    internal void PresentFrameNow()
    {
        // Update forces a synchronous paint of any pending invalidation; it is skipped before the
        // handle exists, because there is nothing to paint yet.
        if (AuxCanvas.IsHandleCreated)
            AuxCanvas.Update();
    }

    internal Control DragSurface => AuxCanvas;

    internal float ScaleFactor
    {
        get => _scaleFactor;
        set
        {
            float normalized = ZoomFactorScaleMath.Normalize(value);
            // Comparing the normalized value skips repaints for inputs that round to the current
            // scale. ScaleFactor is not part of the dirty flag, because the key in RenderFrame
            // already includes it.
            if (_scaleFactor == normalized)
                return;
            _scaleFactor = normalized;
            AuxCanvas.Invalidate();
        }
    }

    internal SKRect LogicalViewport =>
        SKRect.Create(
            0f,
            0f,
            (float)ZoomFactorScaleMath.ToLogicalLength(AuxCanvas.ClientSize.Width, _scaleFactor),
            (float)ZoomFactorScaleMath.ToLogicalLength(AuxCanvas.ClientSize.Height, _scaleFactor));

    internal Point ToLogical(Point deviceClientPoint) =>
        new(
            ZoomFactorScaleMath.ToLogicalPosition(deviceClientPoint.X, _scaleFactor),
            ZoomFactorScaleMath.ToLogicalPosition(deviceClientPoint.Y, _scaleFactor));

    internal int CurrentScrollY => _scrollY;
    internal AuxChartSyncState CurrentSyncState => _syncState;

    // ==================================================================
    //  렌더링
    // ==================================================================

    private void AuxCanvas_PaintSurface(object? sender, SKPaintSurfaceEventArgs e)
    {
        RenderFrame(e.Surface.Canvas, e.Info.Width, e.Info.Height);
    }

    /// <summary>
    /// 프레임을 합성합니다.
    /// 베이스 레이어(확장 비트맵)가 유효하면 블릿만 하고, 무효일 때만 새 버퍼로 다시 그립니다.
    /// 수평 스크롤은 캐시 경계에 닿을 때만 재그리기가 일어나며(O(1) 판정),
    /// 그 외에는 블릿 오프셋(_bufferOriginX - ScrollX)만 바뀝니다.
    /// </summary>
    internal void RenderFrame(SKCanvas canvas, int viewportWidth, int viewportHeight)
    {
        if (_activeRenderer == null || viewportWidth <= 0 || viewportHeight <= 0)
        {
            canvas.Clear(SKColors.White);
            return;
        }

        var key = AuxBaseLayerKey.From(_syncState, _scrollY, _scaleFactor);
        int bufferWidth = BufferWidthFor(viewportWidth);
        int scrollX = _syncState.ScrollX;

        // The base layer is rebuilt when content is dirty, when no bitmap exists yet, when the
        // content key changed (sync state, vertical scroll or zoom), when the size changed, or
        // when the current horizontal scroll would expose pixels outside the cached span;
        // otherwise only the blit offset moves.
        if (_contentDirty || _baseLayerBitmap is null
            || _renderedKey != key
            || _baseLayerBitmap.Width != bufferWidth || _baseLayerBitmap.Height != viewportHeight
            || !AuxBaseLayerBuffer.Covers(scrollX, viewportWidth, _bufferOriginX, bufferWidth))
        {
            RebuildBaseLayer(bufferWidth, viewportWidth, viewportHeight);
            _contentDirty = false;
            _renderedKey = key;
        }

        // 가상 X = 화면좌표 - ScrollX. 버퍼[0] = _bufferOriginX 이므로
        // 화면에 놓을 위치 = _bufferOriginX - ScrollX
        canvas.DrawBitmap(_baseLayerBitmap!, _bufferOriginX - scrollX, 0);
    }

    /// <summary>베이스 비트맵에 쓸 폭 — 줌 1.0이면 확장 버퍼 폭, 그 외에는 뷰포트 폭입니다.</summary>
    private int BufferWidthFor(int viewportWidth)
    {
        // At any zoom other than 1.0 the buffer is only as wide as the viewport, so every
        // horizontal scroll fails the Covers check and forces a redraw; the wide cache only pays
        // off at zoom 1.0.
        if (_scaleFactor != 1.0f)
            return viewportWidth; // 줌 경량 경로: 버퍼 = 뷰포트
        return AuxBaseLayerBuffer.BufferLength(viewportWidth);
    }

    /// <summary>베이스 레이어 비트맵을 확장 구간으로 다시 그립니다.</summary>
    private void RebuildBaseLayer(int bufferWidth, int viewportWidth, int height)
    {
        // The origin is chosen from the current ScrollX before drawing so that the blit offset
        // _bufferOriginX - ScrollX places the visible part of the wider buffer under the viewport.
        _bufferOriginX = AuxBaseLayerBuffer.Origin(_syncState.ScrollX, viewportWidth, bufferWidth);

        if (_baseLayerBitmap is null || _baseLayerBitmap.Width != bufferWidth || _baseLayerBitmap.Height != height)
        {
            _baseLayerBitmap?.Dispose();
            _baseLayerBitmap = new SKBitmap(bufferWidth, height);
        }

        using var offscreen = new SKCanvas(_baseLayerBitmap);
        offscreen.Clear(SKColors.White);

        // 설계 포인트: [가상 좌표 전환] childRect는 버퍼 폭 너비지만,
        // _syncState.ScrollX도 버퍼 기준값으로 바꿔 그려서 버퍼 [0] = 가상 _bufferOriginX 로 맞춥니다.
        // Renderer는 기존 계약(ScrollX 기준)만 따르면 되므로 플러그인 API가 바뀌지 않습니다.
        int logicalWidth = ZoomFactorScaleMath.ToLogicalLength(bufferWidth, _scaleFactor);
        int logicalHeight = ZoomFactorScaleMath.ToLogicalLength(height, _scaleFactor);
        // Scaling is applied before any drawing, so every drawing call below works in logical
        // units; logicalWidth and logicalHeight are the device sizes divided by the zoom, which
        // makes the scaled output fill the bitmap exactly.
        if (_scaleFactor != 1.0f)
        {
            offscreen.Scale(_scaleFactor, _scaleFactor);
        }
        // ScrollX is temporarily swapped to the buffer origin so the renderer, the background and
        // the guide lines all draw buffer column 0 as virtual X _bufferOriginX without any change
        // to the renderer contract; the finally block restores the caller's value even if Render
        // throws, otherwise later frames and tooltips would use the wrong scroll offset.
        int savedX = _syncState.ExchangeScrollX(_bufferOriginX);
        try
        {
            if (DrawNonWorkingBackgroundEnabled && !_activeRenderer!.DrawsOwnNonWorkingBackground)
                DrawNonWorkingBackground(offscreen, logicalWidth, logicalHeight);
            RenderGuideLines(offscreen, logicalWidth, logicalHeight);
            var childRect = new SKRect(0, 0, logicalWidth, logicalHeight);
            _activeRenderer!.Render(offscreen, childRect, _syncState, _scrollY);
        }
        finally
        {
            _syncState.ExchangeScrollX(savedX);
        }

        // 스크롤바 갱신(논리 뷰포트 높이 기준)
        UpdateScrollBar(logicalHeight);
    }

    /// <summary>보조차트 눈금선을 그립니다.</summary>
    private void RenderGuideLines(SKCanvas canvas, int logicalWidth, int logicalHeight)
    {
        if (!ShowGuideLines || GuideLines.Count == 0) return;

        var scaleFrame = _syncState.Scale;
        if (scaleFrame == null) return;

        // The pixels-per-unit value is truncated to an int here, so fractional densities lose
        // their fraction before they reach the guide-line renderer.
        int pixelsPerUnit = (int)AuxChartProjection.GetPixelsPerUnit(_syncState);

        // RebuildBaseLayer 의 offscreen 캔버스에서만 호출되므로 ScrollX 는 이 시점에
        // 버퍼 기준값(_bufferOriginX)으로 바뀌어 있습니다.
        EnsureGuideLineRenderer().Render(
            canvas,
            new Rectangle(0, 0, logicalWidth, logicalHeight),
            scaleFrame,
            pixelsPerUnit,
            _syncState.ScrollX,
            _syncState.ViewStart,
            _syncState.ViewEnd,
            GuideLines,
            true);
    }

    /// <summary>눈금선 렌더러를 lazy 생성합니다. 대기 보류된 폰트가 있으면 즉시 적용합니다.</summary>
    private GuideLineRenderer EnsureGuideLineRenderer()
    {
        if (_guideLineRenderer is null)
        {
            _guideLineRenderer = new GuideLineRenderer();
            if (_pendingGuideLineFont is { } pending)
                _guideLineRenderer.ApplyFont(in pending);
        }
        return _guideLineRenderer;
    }

    /// <summary>비작업 구간 배경(요일 무늬/휴일 짙은 띠)을 그립니다.</summary>
    private void DrawNonWorkingBackground(SKCanvas canvas, int width, int height)
    {
        _nonWorkingBackground.Draw(
            canvas,
            SKRect.Create(0f, 0f, (float)width, (float)height),
            _syncState,
            ColorTheme?.DayStyles ?? DefaultDayStyles,
            null);
    }

    /// <summary>뷰포트 우측 여분 폭 — Dock=Right 스페이서로 확보합니다.</summary>
    internal int RightGutterWidth
    {
        get => _rightGutterWidth;
        set
        {
            if (_rightGutterWidth == value)
                return;

            _rightGutterWidth = value;
            RightGutterSpacer.Width = Math.Max(0, value);
            SyncRightGutter();
        }
    }

    /// <summary>여분 스페이서는 보조차트 스크롤바(우측)가 없을 때만 보입니다.</summary>
    private void SyncRightGutter() => RightGutterSpacer.Visible = _rightGutterWidth > 0 && !AuxVScrollBar.Visible;

    private void UpdateScrollBar(int viewportHeight)
    {
        int contentHeight = _activeRenderer?.GetContentHeight(_syncState) ?? 0;
        // When there is no content, or the content fits, the bar is hidden and the scroll position
        // resets to 0, so a later taller content always starts at the top.
        if (contentHeight <= 0 || contentHeight <= viewportHeight)
        {
            AuxVScrollBar.Visible = false;
            SyncRightGutter(); // 스크롤바가 사라지면 여분 스페이서가 그 자리를 유지
            _scrollY = 0;
            return;
        }

        AuxVScrollBar.Visible = true;
        SyncRightGutter();
        AuxVScrollBar.Minimum = 0;
        AuxVScrollBar.Maximum = contentHeight;
        AuxVScrollBar.LargeChange = Math.Max(1, viewportHeight);
        AuxVScrollBar.SmallChange = Math.Max(1, viewportHeight / 10);
        // The position is clamped to contentHeight - viewportHeight, so shrinking content never
        // leaves the view scrolled past the end; for example, content 500 and viewport 200 give a
        // maximum of 300.
        _scrollY = Math.Min(_scrollY, Math.Max(0, contentHeight - viewportHeight));
        AuxVScrollBar.Value = _scrollY;
    }

    private void AuxCanvas_MouseWheel(object? sender, MouseEventArgs e)
    {
        // When no provider is set, Ctrl or Shift with the wheel is treated as a host gesture, such
        // as zoom or horizontal scroll, and is forwarded instead of being consumed here.
        bool ownedWheel = IsHostOwnedWheelGesture?.Invoke()
            ?? (ModifierKeys.HasFlag(Keys.Control) || ModifierKeys.HasFlag(Keys.Shift));
        if (ownedWheel || !AuxVScrollBar.Visible)
        {
            UnhandledMouseWheel?.Invoke(e);
            return;
        }
        // The wheel moves one SmallChange (a tenth of the viewport) per notch, whatever the size
        // of Delta; scrolling up gives a negative step.
        int delta = e.Delta > 0 ? -AuxVScrollBar.SmallChange : AuxVScrollBar.SmallChange;
        // The upper bound Maximum - LargeChange matches the last reachable thumb position, because
        // Maximum is set to the content height and LargeChange to the viewport height.
        int newValue = Math.Clamp(_scrollY + delta,
            AuxVScrollBar.Minimum, Math.Max(0, AuxVScrollBar.Maximum - AuxVScrollBar.LargeChange));
        if (newValue != _scrollY)
        {
            _scrollY = newValue;
            AuxVScrollBar.Value = _scrollY;
            AuxCanvas.Invalidate();
            ScrollYChanged?.Invoke(_scrollY);
        }
    }

    /// <summary>스크롤바 직접 조작(트랙 클릭/드래그/화살표) 시</summary>
    private void AuxVScrollBar_Scroll(object? sender, ScrollEventArgs e)
    {
        // The scrollbar value is taken as it is without clamping, because the bar's own range
        // already limits it; the base layer key includes _scrollY, so the next paint rebuilds.
        _scrollY = e.NewValue;
        AuxCanvas.Invalidate();
        ScrollYChanged?.Invoke(_scrollY);
    }

    private void AuxCanvas_MouseMove(object? sender, MouseEventArgs e)
    {
        // 설계 포인트: 마우스 좌표는 장치 픽셀이므로 줌 배율을 역으로 적용한 논리 좌표로 렌더러에 질의합니다.
        if (_activeRenderer == null)
            return;
        // Mouse coordinates are device pixels, so they are divided by the zoom before the renderer
        // is queried; the tooltip itself is still placed in device pixels.
        var logical = ToLogical(new Point(e.X, e.Y));
        string? text = _activeRenderer.GetTooltipText(logical.X, logical.Y, _syncState, _scrollY);
        if (text != null)
        {
            // 마우스 커서 오른쪽 12px, 아래 18px에 툴팁을 배치합니다.
            var pos = new Point(e.X + GanttConstants.TooltipOffsetX, e.Y + GanttConstants.TooltipOffsetY);
            // 문구가 바뀌었거나 커서가 8px 이상 이동했을 때만 다시 표시합니다 —
            // 작은 떨림마다 말풍선이 다시 그려지며 흔들리지 않도록 합니다.
            if (!string.Equals(_lastTooltipText, text, StringComparison.Ordinal)
                || Math.Abs(pos.X - _lastTooltipPos.X) >= GanttConstants.TooltipMoveThreshold
                || Math.Abs(pos.Y - _lastTooltipPos.Y) >= GanttConstants.TooltipMoveThreshold)
            {
                // 5초 자동 숨김으로 고정 표시(정지 시 깜박임 방지)
                _toolTip.Show(text, AuxCanvas, pos.X, pos.Y, GanttConstants.TooltipAutoPopDelay);
                _lastTooltipText = text;
                _lastTooltipPos = pos;
            }
        }
        else
        {
            HideTooltip();
        }
    }

    private void AuxCanvas_MouseLeave(object? sender, EventArgs e)
    {
        HideTooltip();
    }

    private void HideTooltip()
    {
        // Hide is only called while a tooltip is shown, so repeated moves over empty areas do not
        // keep hiding an already hidden tooltip.
        if (_lastTooltipText != null)
        {
            _toolTip.Hide(AuxCanvas);
            _lastTooltipText = null;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _toolTip.Dispose();
            _baseLayerBitmap?.Dispose();
            _nonWorkingBackground.Dispose();
            _guideLineRenderer?.Dispose();
            components?.Dispose();
        }
        base.Dispose(disposing);
    }

    // ------------------------------------------------------------------
    //  Designer — 본문 배경은 흰색
    // ------------------------------------------------------------------
    private void InitializeComponent()
    {
        AuxCanvas = new SKControl();
        AuxVScrollBar = new VScrollBar();
        RightGutterSpacer = new Panel();
        SuspendLayout();

        // AuxCanvas — 남은 영역 전체 채움
        AuxCanvas.Dock = DockStyle.Fill;
        AuxCanvas.Location = new Point(0, 0);
        AuxCanvas.Name = "AuxCanvas";
        AuxCanvas.Size = new Size(583, 150);
        AuxCanvas.TabIndex = 0;
        AuxCanvas.AccessibleName = "보조차트 캔버스";
        AuxCanvas.AccessibleDescription = "리소스 히스토그램/S-Curve/사용량 그리드를 표시하는 영역";
        AuxCanvas.AccessibleRole = AccessibleRole.Chart;

        // AuxVScrollBar — 우측 스크롤바, Dock=Right, 기본 숨김
        AuxVScrollBar.Dock = DockStyle.Right;
        AuxVScrollBar.Location = new Point(583, 0);
        AuxVScrollBar.Name = "AuxVScrollBar";
        AuxVScrollBar.Size = new Size(17, 150);
        AuxVScrollBar.TabIndex = 1;
        AuxVScrollBar.Visible = false;
        AuxVScrollBar.AccessibleName = "보조차트 수직 스크롤바";

        // RightGutterSpacer — 메인 작업창 우측 칼럼 폭 일치용 여분(RightGutterWidth>0일 때만)
        RightGutterSpacer.Dock = DockStyle.Right;
        RightGutterSpacer.Name = "RightGutterSpacer";
        RightGutterSpacer.Size = new Size(0, 150);
        RightGutterSpacer.Visible = false;
        RightGutterSpacer.TabStop = false;

        // AuxChartControl
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = Color.White;
        Controls.Add(AuxCanvas);
        Controls.Add(AuxVScrollBar);
        Controls.Add(RightGutterSpacer);
        Name = "AuxChartControl";
        Size = new Size(600, 150);
        AccessibleName = "보조차트 패널";
        AccessibleDescription = "메인 간트 차트와 동기화되는 보조 분석 차트";
        AccessibleRole = AccessibleRole.Grouping;
        ResumeLayout(false);
    }
}
