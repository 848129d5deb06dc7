using System.Drawing;
using System.Windows.Forms;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using SyncGantt.Components.Skia;
using SyncGantt.Models;
using SyncGantt.Utils;

namespace SyncGantt.Controls;

/// <summary>
/// 라벨 셀의 텍스트를 그리는 Skia 렌더 대상.
/// 불투명한 배경색이 있으면 칠하고, 그 위에 글자를 그린다.
/// </summary>
/// <remarks>
/// - 글꼴은 <see cref="GanttFontResolver"/>로 해석한다.
/// - 크기에는 라벨이 받은 포인트를 그대로 쓰고, 확대만 <see cref="ScaleFactor"/>로 받아 곱한다.
/// </remarks>
internal sealed class SkiaTextLabel : SKControl
{
    /// <summary>이 컨트롤이 소유한 typeface — Dispose에서 해제한다.</summary>
    private SKTypeface? _ownedRegularTypeface;
    private SKTypeface? _ownedEmphasisTypeface;

    /// <summary>
    /// The two paints are reused for every frame and released in Dispose.
    /// </summary>
    private readonly SKPaint _regularPaint = new() { IsAntialias = true, SubpixelText = true };
    private readonly SKPaint _emphasisPaint = new() { IsAntialias = true, SubpixelText = true };

    private ResolvedFontStyle _regularStyle;
    private ResolvedFontStyle _emphasisStyle;

    private Color _textColor = ColorTranslator.FromHtml("#1A1D23");
    private bool _emphasis;
    private ContentAlignment _textAlign = ContentAlignment.MiddleLeft;
    private float _scaleFactor = 1f;

    public SkiaTextLabel()
    {
        // 표시 전용 컨트롤이라 선택(포커스) 대상에서 뺀다.
        SetStyle(ControlStyles.Selectable, false);
        TabStop = false;
        AccessibleRole = AccessibleRole.StaticText;

        // 본문은 두께 400, 강조본은 역할 기본 두께로 맞춘다.
        var normal = GanttFontResolver.Resolve(null, GanttFontScope.AuxLabel);
        var regular = GanttTypography.WithRole(normal, GanttTypographyRole.Header, SKFontStyleWeight.Normal);
        var emphasis = GanttTypography.WithRole(normal, GanttTypographyRole.Header, null);
        ApplyFonts(regular, emphasis);
    }

    /// <summary>강조 글꼴로 그릴지 여부.</summary>
    internal bool Emphasis
    {
        get => _emphasis;
        set
        {
            if (_emphasis == value) return;
            _emphasis = value;
            Invalidate();
        }
    }

    /// <summary>기본 글자색 — 본문·강조본의 글꼴에 따로 정한 색이 없을 때만 쓰인다.</summary>
    internal Color TextColor
    {
        get => _textColor;
        set
        {
            _textColor = value;
            Invalidate();
        }
    }

    /// <summary>글자 정렬.</summary>
    internal ContentAlignment TextAlign
    {
        get => _textAlign;
        set
        {
            _textAlign = value;
            Invalidate();
        }
    }

    /// <summary>
    /// 줌 배율. 글자 크기에 곱해진다.
    /// </summary>
    internal float ScaleFactor
    {
        get => _scaleFactor;
        set
        {
            float normalized = ZoomFactorScaleMath.Normalize(value);
            // The tolerance skips repaints caused by float noise after normalization.
            if (Math.Abs(normalized - _scaleFactor) < 0.0001f) return;
            _scaleFactor = normalized;
            Invalidate();
        }
    }

    internal ResolvedFontStyle RegularStyle => _regularStyle;

    internal ResolvedFontStyle EmphasisStyle => _emphasisStyle;

    /// <summary>강조본 붓의 typeface 두께. typeface가 없으면 0.</summary>
    internal int EmphasisTypefaceWeight => _emphasisPaint.Typeface?.FontWeight ?? 0;

    /// <summary>실제로 칠한 글자 크기.</summary>
    internal float EffectiveTextSizePx => (_emphasis ? _emphasisStyle.Size : _regularStyle.Size) * _scaleFactor;

    /// <summary>두 글꼴 역할을 채운다(regular = 본문, emphasis = 강조).</summary>
    internal void ApplyFonts(in ResolvedFontStyle regular, in ResolvedFontStyle emphasis)
    {
        _regularStyle = regular;
        _emphasisStyle = emphasis;
        // Each paint swaps its typeface through its own owned slot, so replacing fonts releases
        // the typeface the control owned before.
        GanttFontPaintExtensions.SwapOwnedTypeface(_regularPaint, ref _ownedRegularTypeface, regular);
        GanttFontPaintExtensions.SwapOwnedTypeface(_emphasisPaint, ref _ownedEmphasisTypeface, emphasis);
        Invalidate();
    }

    /// <summary>
    /// 현재 상태를 캔버스에 그린다. <see cref="OnPaintSurface"/>가 부르고, 오프스크린 캔버스로도 부를 수 있다.
    /// <paramref name="deviceWidth"/>·<paramref name="deviceHeight"/>는 장치 픽셀 크기다.
    /// </summary>
    internal void RenderFrame(SKCanvas canvas, int deviceWidth, int deviceHeight)
    {
        // BackColor가 완전 불투명일 때만 칠하고, 그 밖에는 투명으로 비운다.
        canvas.Clear(BackColor.A == 255 ? ToSKColor(BackColor) : SKColors.Transparent);

        if (string.IsNullOrEmpty(Text) || deviceWidth <= 0 || deviceHeight <= 0)
        {
            return;
        }

        ResolvedFontStyle style = _emphasis ? _emphasisStyle : _regularStyle;
        SKPaint paint = _emphasis ? _emphasisPaint : _regularPaint;

        // TextSize stays unscaled. The zoom is applied by scaling the canvas, so the layout works
        // in unscaled units.
        paint.TextSize = style.Size;
        paint.Color = style.Color ?? ToSKColor(_textColor);

        int restoreCount = canvas.Save();
        if (Math.Abs(_scaleFactor - 1f) > 0.0001f)
        {
            canvas.Scale(_scaleFactor);
        }

        // Example: a 200 px wide surface at scale 2 gives 100 view units. Padding is subtracted in
        // those same units.
        float viewWidth = deviceWidth / _scaleFactor;
        float viewHeight = deviceHeight / _scaleFactor;
        SKRect bounds = new(
            Padding.Left,
            Padding.Top,
            viewWidth - Padding.Right,
            viewHeight - Padding.Bottom);
        // The clip keeps text inside the padding box even when it overflows.
        canvas.ClipRect(bounds);

        SkiaTextLayout.Draw(canvas, paint, Text, bounds, _textAlign, true);

        // Restoring removes both the scale and the clip, so a caller's offscreen canvas is
        // returned unchanged.
        canvas.RestoreToCount(restoreCount);
    }

    protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
    {
        base.OnPaintSurface(e);
        RenderFrame(e.Surface.Canvas, e.Info.Width, e.Info.Height);
    }

    protected override void OnTextChanged(EventArgs e)
    {
        base.OnTextChanged(e);
        Invalidate();
    }

    private static SKColor ToSKColor(Color color) => new(color.R, color.G, color.B, color.A);

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The paints are disposed before the typefaces they may still reference.
            _regularPaint.Dispose();
            _emphasisPaint.Dispose();
            _ownedRegularTypeface?.Dispose();
            _ownedRegularTypeface = null;
            _ownedEmphasisTypeface?.Dispose();
            _ownedEmphasisTypeface = null;
        }
        base.Dispose(disposing);
    }
}
