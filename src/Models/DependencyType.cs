namespace SyncGantt.Models;

/// <summary>
/// The link type; IGanttMenuHost.ChangeDependencyType takes one of these.
/// </summary>
public enum DependencyType { FS, SS, FF, SF }
