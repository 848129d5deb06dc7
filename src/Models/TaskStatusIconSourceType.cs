namespace SyncGantt.Models;

/// <summary>Where a status icon's image comes from.</summary>
public enum TaskStatusIconSourceType
{
    LocalFile,
    Svg,
    Material,
}
