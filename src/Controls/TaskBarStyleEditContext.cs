using SkiaSharp;
using SyncGantt.Models;

namespace SyncGantt.Controls;

/// <summary>
/// Presentation snapshot for the task-bar style editor. It only groups already-resolved UI read
/// values (the domain read results stay caller-computed so call order is unchanged); nothing here
/// mutates state.
/// </summary>
public sealed record TaskBarStyleEditContext(
    TaskBarStyle Style,
    BarFillMode? ModeOverride,
    BarFillMode GlobalMode,
    SKColor BodyColor,
    bool BodyAuto,
    SKColor ProgressColor,
    bool ProgressAuto,
    SKColor StripeColor,
    bool StripeAuto,
    bool IsTaskScope,
    TaskBarStyle? GlobalStyle = null,
    bool HasStyleOverride = false,
    string StateName = "기본",
    int TargetCount = 1,
    string? PrimaryTaskName = null,
    ProgressBarLayout? GlobalProgressLayout = null);
