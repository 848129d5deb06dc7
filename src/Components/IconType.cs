/*
 * Public icon kind enumeration; Clamp is its only and default value.
 */
using SkiaSharp;

namespace SyncGantt.Components;

public enum IconType { Clamp }
