namespace SyncGantt.Components;

/// <summary>How the cached base layer is brought up to date for the next frame.</summary>
internal enum BaseLayerUpdateKind
{
    /// <summary>
    /// Reuse is value 0, the default of an unset field.
    /// </summary>
    Reuse,
    IncrementalVertical,
    FullRebuild,
}
