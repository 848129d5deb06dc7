/*
 * Contract for drawing one dependency arrow between two bar rectangles on an SKCanvas.
 */
using SkiaSharp;
using SyncGantt.Models;

namespace SyncGantt.Components.DependencyRouting;

internal interface IDependencyRoutingStrategy
{
  void DrawArrow(SKCanvas canvas, SKRect predRect, SKRect succRect, TaskDependency dep, bool isSelected, DependencyDrawingContext context);
}
