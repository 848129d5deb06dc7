namespace SyncGantt.Utils;

/// <summary>Typographic role of a text, giving its built-in size and weight (see <see cref="GanttTypography"/>).</summary>
public enum GanttTypographyRole
{
    Body,
    Caption,
    Header,
    Small,
}
