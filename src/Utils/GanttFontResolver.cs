using Color = System.Drawing.Color;
using FontStyle = System.Drawing.FontStyle;
using GraphicsUnit = System.Drawing.GraphicsUnit;
using SyncGantt.Models;
using SkiaSharp;
using System.Drawing;

namespace SyncGantt.Utils;

/// <summary>
/// Font 해소 결과 — SKPaint에 대입 가능한 글꼴·굵기·기울임·색(null이면 지정 안 함).
/// </summary>
internal readonly record struct ResolvedFontStyle(
    string? Family,
    float Size,
    SKFontStyleWeight? Weight,
    bool Italic,
    SKColor? Color,
    bool IsBuiltInDefault);

/// <summary>
/// 범위별 글꼴 스타일 해소: 범위 설정 &gt; 전역 설정 &gt; 내장 기본값.
/// Size 0 = 미지정, Weight null = 미지정, Color null = 미지정.
/// </summary>
internal static class GanttFontResolver
{
    /// <summary>Font 포인트 크기를 픽셀로 변환하는 비율(1pt = 1.333px, 96 DPI 기준).</summary>
    internal const float PointToPixel = 1.3333334f;

    /// <summary>
    /// 설정과 범위(scope)로 최종 Font 값을 해소한다.
    /// 설정이 없으면 IsBuiltInDefault가 참이고 내장 기본 크기·굵기를 쓴다.
    /// </summary>
    internal static ResolvedFontStyle Resolve(GanttFontSettings? settings, GanttFontScope scope)
    {
        // 범위별 설정을 먼저 보고, 없으면 전역 설정으로 폴백.
        GanttFontStyle? element = settings?.GetScope(scope);
        GanttFontStyle? global = settings?.Global;

        string? family = element?.FontFamily ?? global?.FontFamily;
        // A size of 0 or less counts as unset, so a scope size of 0 falls back to the global size
        // rather than overriding it.
        float size = element?.FontSize is { } es && es > 0 ? es
            : global?.FontSize is { } gs && gs > 0 ? gs : 0f;
        bool? bold = element?.IsBold ?? global?.IsBold;
        bool? italic = element?.IsItalic ?? global?.IsItalic;
        // Color is resolved only for scopes that allow it; an invalid hex string gives null, as if
        // unset.
        SKColor? color = AllowsColor(scope) ? ParseColor(element?.ColorHex ?? global?.ColorHex) : null;

        // Configured sizes are in points and converted, e.g. 12pt becomes 16px; built-in sizes are
        // already pixels.
        float resolvedSize = size > 0f ? size * PointToPixel : BuiltInSize(scope);
        // Bold maps to SemiBold, not Bold, and an explicit false forces Normal even where the
        // built-in role is heavier.
        SKFontStyleWeight? resolvedWeight = bold is { } b
            ? (b ? SKFontStyleWeight.SemiBold : SKFontStyleWeight.Normal)
            : BuiltInWeight(scope);

        // Uses the raw settings, not resolved values, so a color set for a scope that disallows it
        // does not clear this flag.
        bool isBuiltInDefault = family == null && size <= 0 && bold == null && italic == null && color == null;
        return new ResolvedFontStyle(family, resolvedSize, resolvedWeight, italic ?? false, color, isBuiltInDefault);
    }

    /// <summary>scope별 기본 크기(px) — 값은 GanttTypography 기준.</summary>
    internal static float BuiltInSize(GanttFontScope scope) =>
        BuiltInRole(scope) is { } role ? GanttTypography.Size(role) : 0f;

    internal static SKFontStyleWeight? BuiltInWeight(GanttFontScope scope) =>
        BuiltInRole(scope) is { } role ? GanttTypography.Weight(role) : null;

    /// <summary>GanttFontScope → GanttTypographyRole 매핑(내장 기본값의 기준).</summary>
    internal static GanttTypographyRole? BuiltInRole(GanttFontScope scope) => scope switch
    {
        GanttFontScope.TaskCaption => GanttTypographyRole.Caption,
        GanttFontScope.TimelineHeader => GanttTypographyRole.Header,
        GanttFontScope.GridHeader => GanttTypographyRole.Header,
        GanttFontScope.GridCell => GanttTypographyRole.Body,
        GanttFontScope.SummaryCaption => GanttTypographyRole.Caption,
        GanttFontScope.GuideLineLabel => GanttTypographyRole.Caption,
        _ => null,
    };

    /// <summary>
    /// 해소 결과로 타입페이스 생성 — 글꼴 패밀리 + Weight(미지정이면 Normal) + 기울임을 GanttFonts.Resolve에 넘긴다.
    /// </summary>
    internal static SKTypeface CreateTypeface(in ResolvedFontStyle resolved)
    {
        var weight = resolved.Weight ?? SKFontStyleWeight.Normal;
        var slant = resolved.Italic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright;
        return GanttFonts.Resolve(resolved.Family, new SKFontStyle(
            weight, SKFontStyleWidth.Normal, slant));
    }

    /// <summary>
    /// 해소 결과 → System.Drawing.Font(픽셀 단위, zoomScale 배율 적용).
    /// 패밀리 미지정이거나 Pretendard면 GanttFonts의 폰트를, 아니면 시스템 글꼴을 쓰고 생성 실패 시 GanttFonts로 폴백한다.
    /// </summary>
    internal static Font CreateGdiFont(in ResolvedFontStyle resolved, float zoomScale = 1f)
    {
        // Size is clamped to at least 1px, and a zoom of zero or below is treated as 1 so an unset
        // scope with size 0 still gives a usable font.
        float fontSize = Math.Max(1f, resolved.Size * (zoomScale <= 0f ? 1f : zoomScale));
        var weight = resolved.Weight ?? SKFontStyleWeight.Normal;
        string? family = resolved.Family;
        if (string.IsNullOrWhiteSpace(family) || family.Equals("Pretendard", StringComparison.OrdinalIgnoreCase))
        {
            return GanttFonts.CreateGdiFontPx(fontSize, weight, resolved.Italic);
        }

        FontStyle style = FontStyle.Regular;
        // SemiBold (600) and heavier map to GDI Bold, because GDI offers only regular and bold
        // weights.
        if ((int)weight >= 600)
        {
            style |= FontStyle.Bold;
        }

        if (resolved.Italic)
        {
            style |= FontStyle.Italic;
        }

        try
        {
            // The Font keeps its own reference to the family, so disposing the FontFamily here is
            // fine; an unknown family name throws and falls back.
            using var fontFamily = new FontFamily(family);
            return new Font(fontFamily, fontSize, style, GraphicsUnit.Pixel);
        }
        catch
        {
            return GanttFonts.CreateGdiFontPx(fontSize, weight, resolved.Italic);
        }
    }

    /// <summary>
    /// 색 설정 허용 여부 — TaskCaption과 GuideLineLabel은 색 설정을 적용하지 않는다.
    /// </summary>
    private static bool AllowsColor(GanttFontScope scope) =>
        scope is not (GanttFontScope.TaskCaption or GanttFontScope.GuideLineLabel);

    private static SKColor? ParseColor(string? hex)
    {
        if (string.IsNullOrWhiteSpace(hex))
        {
            return null;
        }

        return SKColor.TryParse(hex, out SKColor c) ? c : null;
    }
}

/// <summary>
/// SKPaint에 해소된 글꼴을 적용하는 확장 메서드.
/// </summary>
internal static class GanttFontPaintExtensions
{
    /// <summary>
    /// Paint.Typeface에 해소된 글꼴을 대입하고, 이전에 소유하던 타입페이스를 dispose한 뒤 새 것으로 교체한다.
    /// </summary>
    internal static void SwapOwnedTypeface(this SKPaint paint, ref SKTypeface? owned, in ResolvedFontStyle resolved)
    {
        // The new typeface is assigned before the old one is disposed so the paint never holds a
        // disposed typeface.
        SKTypeface candidate = GanttFontResolver.CreateTypeface(resolved);
        paint.Typeface = candidate;
        owned?.Dispose();
        owned = candidate;
    }
}
