/*
 * Holds the chart's colour palette as settable SKColor properties, grouped by name into surfaces
 * and rows, text, task states, today marker, dependency lines, order and unassigned rows, parking,
 * histogram, S-curve, usage grid and header. Each instance parses its own default values when it
 * is constructed. The read-only alias properties near the end forward to existing properties
 * instead of holding colours of their own.
 */
using SkiaSharp;
using SyncGantt.Models;

namespace SyncGantt.Components;

/// <summary>
/// SkiaSharp colour palette ของ chart (ค่าเริ่มต้นปรับแก้ได้ผ่าน setter)
/// </summary>
internal sealed class ChartColorTheme
{
    /// <summary>
    /// SKColor.Parse throws on a malformed string, so an invalid literal in any of these
    /// initialisers makes constructing the theme fail.
    /// </summary>
    public SKColor Background { get; set; } = SKColor.Parse("#FDFDFC");
    public SKColor Surface { get; set; } = SKColor.Parse("#FFFFFF");
    public SKColor Surface2 { get; set; } = SKColor.Parse("#F8F9FB");
    public SKColor Surface3 { get; set; } = SKColor.Parse("#F1F3F7");
    public SKColor Divider { get; set; } = SKColor.Parse("#F2F4F7");
    public SKColor Border { get; set; } = SKColor.Parse("#E7E9EF");
    public SKColor BorderStrong { get; set; } = SKColor.Parse("#D5D9E2");
    public SKColor GridLine { get; set; } = SKColor.Parse("#F2F4F7");
    public SKColor DateBoundaryLine { get; set; } = SKColor.Parse("#A0A0A0");
    public SKColor DateUnitLine { get; set; } = SKColor.Parse("#D5D9E2");
    public SKColor RowAlt { get; set; } = SKColor.Parse("#F6F7F9");
    public SKColor RowHover { get; set; } = SKColor.Parse("#F4F6FA");
    public SKColor RowSelected { get; set; } = SKColor.Parse("#EEF3FF");
    public SKColor Text { get; set; } = SKColor.Parse("#1A1D23");
    public SKColor TextMuted { get; set; } = SKColor.Parse("#5B6270");
    public SKColor TextDim { get; set; } = SKColor.Parse("#8A909B");
    public SKColor TextFaint { get; set; } = SKColor.Parse("#B2B7C0");
    public SKColor Primary500 { get; set; } = SKColor.Parse("#3D6BFF");
    public SKColor Primary700 { get; set; } = SKColor.Parse("#1F43BE");
    public SKColor TaskBodyBg { get; set; } = SKColor.Parse("#EEF3FF");
    /// <summary>
    /// The four-argument constructor takes red, green, blue and alpha bytes; an alpha of 0x14 is 20
    /// of 255, so this border is mostly transparent over what lies beneath it.
    /// </summary>
    public SKColor TaskBorder { get; set; } = new(26, 29, 35, 0x14);
    /// <summary>
    /// Same byte order; the RGB bytes 61, 107, 255 are 3D, 6B, FF in hex, so the fill matches
    /// Primary500, while an alpha of 0x1F (31 of 255) keeps it faint.
    /// </summary>
    public SKColor TaskProgressFill { get; set; } = new(61, 107, 255, 0x1F);
    public SKColor SuccessAccent { get; set; } = SKColor.Parse("#17A673");
    public SKColor SuccessBg { get; set; } = SKColor.Parse("#EAFBF3");
    public SKColor SuccessText { get; set; } = SKColor.Parse("#0F5C41");
    public SKColor WarningAccent { get; set; } = SKColor.Parse("#C48412");
    public SKColor WarningBg { get; set; } = SKColor.Parse("#FDF5E4");
    public SKColor WarningText { get; set; } = SKColor.Parse("#6A4706");
    public SKColor DangerAccent { get; set; } = SKColor.Parse("#C84342");
    public SKColor DangerBg { get; set; } = SKColor.Parse("#FDECEC");
    public SKColor DangerText { get; set; } = SKColor.Parse("#7A2828");
    public SKColor CriticalAccent { get; set; } = SKColor.Parse("#7C3AED");
    public SKColor CriticalBg { get; set; } = SKColor.Parse("#F3EDFF");
    public SKColor CriticalText { get; set; } = SKColor.Parse("#4C1D95");
    public SKColor Today { get; set; } = SKColor.Parse("#E5484D");
    /// <summary>
    /// The RGB bytes 229, 72, 77 equal Today's E5, 48, 4D with alpha 0x24 (36 of 255), but the two
    /// are independent properties, so assigning Today does not change TodayDim.
    /// </summary>
    public SKColor TodayDim { get; set; } = new(229, 72, 77, 0x24);

    /// <summary>
    /// Dependency-line colours for the normal, hover, selected and violation states, followed by
    /// the badge background and badge text.
    /// </summary>
    public SKColor DepLine { get; set; } = SKColor.Parse("#9AA0AC");
    public SKColor DepLineHover { get; set; } = SKColor.Parse("#2A56E8");
    public SKColor DepLineSelected { get; set; } = SKColor.Parse("#1F43BE");
    public SKColor DepLineViolation { get; set; } = SKColor.Parse("#C84342");
    public SKColor DepBadgeBg { get; set; } = SKColor.Parse("#2A2F38");
    public SKColor DepBadgeText { get; set; } = SKColor.Parse("#FFFFFF");

    /// <summary>
    /// The order and unassigned groups each have four colours: tint, accent, accent text and badge
    /// background.
    /// </summary>
    public SKColor OrderTint { get; set; } = SKColor.Parse("#FFFBF0");
    public SKColor OrderAccent { get; set; } = SKColor.Parse("#D97706");
    public SKColor OrderAccentText { get; set; } = SKColor.Parse("#92400E");
    public SKColor OrderBadgeBg { get; set; } = SKColor.Parse("#FEF3C7");

    public SKColor UnassignedTint { get; set; } = SKColor.Parse("#FBFAFF");
    public SKColor UnassignedAccent { get; set; } = SKColor.Parse("#7C3AED");
    public SKColor UnassignedAccentText { get; set; } = SKColor.Parse("#5B21B6");
    public SKColor UnassignedBadgeBg { get; set; } = SKColor.Parse("#EDE9FE");

    public SKColor ParkOkBg { get; set; } = SKColor.Parse("#DBEAFE");
    public SKColor ParkNoBg { get; set; } = SKColor.Parse("#FEE2E2");

    public SKColor HistogramBar { get; set; } = SKColor.Parse("#3D6BFF");
    public SKColor HistogramOverload { get; set; } = SKColor.Parse("#C84342");
    public SKColor HistogramCapacityLine { get; set; } = SKColor.Parse("#C48412");
    public SKColor HistogramGridLine { get; set; } = SKColor.Parse("#F2F4F7");
    public SKColor HistogramVerticalGrid { get; set; } = SKColor.Parse("#F2F4F7");
    public SKColor HistogramBaseline { get; set; } = SKColor.Parse("#F2F4F7");
    public SKColor HistogramBackground { get; set; } = SKColor.Parse("#FFFFFF");
    public SKColor HistogramSelectedBar { get; set; } = SKColor.Parse("#D97706");

    public SKColor SCurvePlanned { get; set; } = SKColor.Parse("#3D6BFF");
    public SKColor SCurveActual { get; set; } = SKColor.Parse("#17A673");

    /// <summary>
    /// The usage-grid colours are separate settable properties; which one a cell gets is decided by
    /// the code that reads this theme.
    /// </summary>
    public SKColor UsageGridIdle { get; set; } = SKColor.Parse("#F5F5F5");
    public SKColor UsageGridLow { get; set; } = SKColor.Parse("#81C784");
    public SKColor UsageGridMedLow { get; set; } = SKColor.Parse("#4CAF50");
    public SKColor UsageGridMedium { get; set; } = SKColor.Parse("#FDD835");
    public SKColor UsageGridHigh { get; set; } = SKColor.Parse("#FFA726");
    public SKColor UsageGridFull { get; set; } = SKColor.Parse("#EF5350");
    public SKColor UsageGridOver { get; set; } = SKColor.Parse("#C62828");
    public SKColor UsageGridSelectedBorder { get; set; } = SKColor.Parse("#16191F");

    /// <summary>
    /// PrimaryColor and AccentColor start with the same literals as Primary500 and Primary700 but
    /// are separate properties, so assigning one of a pair does not update the other.
    /// </summary>
    public SKColor PrimaryColor { get; set; } = SKColor.Parse("#3D6BFF");
    public SKColor AccentColor { get; set; } = SKColor.Parse("#1F43BE");
    public SKColor HeaderColor { get; set; } = SKColor.Parse("#FFFFFF");

    /// <summary>
    /// The aliases have no setter and read their target on every access, so assigning Text also
    /// changes TextColor; these colours can only be changed through their targets.
    /// </summary>
    public SKColor TextColor => Text;               // alias
    public SKColor HeaderGridColor => Divider;      // alias
    public SKColor GridColor => GridLine;           // alias
    public SKColor SelectedRowColor => RowSelected; // alias
    public SKColor AlternateRowColor => RowAlt;     // alias

    /// <summary>
    /// Each theme instance creates its own DayStyleSettings; the setter replaces the whole object,
    /// so code holding the old reference keeps seeing the old settings.
    /// </summary>
    public DayStyleSettings DayStyles { get; set; } = new();
}
