/*
 * Holds five accent colors for resource dots; DrawResourceColorDot picks one by the absolute
 * resource Id modulo the length of this array.
 */
namespace SyncGantt.Controls;

public partial class GanttGridViewControl
{
    private static readonly Color[] ResourceAccentPalette =
    [
        ColorTranslator.FromHtml("#3D6BFF"),
        ColorTranslator.FromHtml("#17A673"),
        ColorTranslator.FromHtml("#C48412"),
        ColorTranslator.FromHtml("#7C3AED"),
        ColorTranslator.FromHtml("#C84342"),
    ];
}
