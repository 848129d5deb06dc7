namespace SyncGantt.Models;

/// <summary>Text area a font style applies to. Global is the base style read through its own property.</summary>
public enum GanttFontScope
{
    Global,
    TaskCaption,
    TimelineHeader,
    GridHeader,
    GridCell,
    SummaryCaption,
    GuideLineLabel,
    AuxLabel,
}
