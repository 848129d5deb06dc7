/*
 * Flat description of one icon offered for selection, carrying a relative and an absolute path
 * plus an availability flag alongside its label, category and tags.
 */
using System.Collections.Generic;

namespace SyncGantt.Models;

public sealed class MaterialIconChoice
{
    public string Id { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public string Category { get; set; } = "general";
    public string RelativePath { get; set; } = string.Empty;
    public string AbsolutePath { get; set; } = string.Empty;
    public bool IsAvailable { get; set; }
    public List<string> Tags { get; set; } = new();
}
