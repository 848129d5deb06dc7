/*
 * Callback signature that paints a base layer onto an SKCanvas from a context.
 */
using SkiaSharp;

namespace SyncGantt.Components;

internal delegate void RenderBaseLayerDelegate(SKCanvas canvas, BaseLayerRenderContext context);
