/*
 * Contract for auxiliary components that take a ChartColorTheme through one method.
 */
using System.Drawing.Drawing2D;
using SkiaSharp;
using SyncGantt.Models;
using SyncGantt.Services;

namespace SyncGantt.Components;

internal interface IAuxThemeClient
{
  void ApplyTheme(ChartColorTheme theme);
}
