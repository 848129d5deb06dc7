using System.Drawing;
using SkiaSharp;
using SyncGantt.Components.Skia;
using SyncGantt.Models;

namespace SyncGantt.Components;

/// <summary>
/// วาด campaign bands (kickoff spine และ joint) ทับ task bar ใน viewport
/// ใช้ paint และ round rect ชุดเดียวซ้ำทุก band แทนการ allocate ใหม่
/// </summary>
internal sealed class CampaignBandRenderer : IDisposable
{
    // ใช้ซ้ำเพื่อลดการ allocate ต่อเฟรม
    private readonly SKPaint _fillPaint = new SKPaint
    {
        Style = SKPaintStyle.Fill,
        IsAntialias = true
    };
    /// <summary>
    /// Reused for every band. SetRectRadii overwrites it on each Start draw, so nothing carries
    /// over from the previous band.
    /// </summary>
    private readonly SKRoundRect _roundRect = new SKRoundRect();
    /// <summary>
    /// Only slots 0 and 3 (top-left and bottom-left) are ever written. Slots 1 and 2 stay zero,
    /// which gives the square right corners.
    /// </summary>
    private readonly SKPoint[] _startRadii = new SKPoint[4];

    /// <summary>วาด campaign bands บน viewport ตามตำแหน่ง dock ของ band</summary>
    public void Render(
        SKCanvas canvas,
        Rectangle viewport,
        IReadOnlyDictionary<int, CampaignBand> bands,
        TaskBarHits taskBounds,
        Func<string, SKColor> colorOf,
        CampaignBandDock dock,
        IReadOnlyDictionary<int, RowBarSlot> rowSlots,
        RowBarSlot standardSlot)
    {
        // With no bands or no bars there is nothing to draw, and this also skips creating the clip
        // scope.
        if (bands.Count == 0 || taskBounds.Count == 0) return;

        // The clip is restored when the scope is disposed at method exit, so no band is drawn past
        // the viewport.
        using var _ = new ClipScope(canvas, viewport);

        // Loops over the smaller side. With fewer bands, it fetches the bars of each campaign.
        // Otherwise it looks up each bar's band in the dictionary.
        if (bands.Count <= taskBounds.Count)
        {
            foreach (var (campaignId, band) in bands)
            {
                foreach (var bar in taskBounds.RowsOf(campaignId))
                {
                    // A band is drawn once per anchor row, so a campaign spread over several rows
                    // draws several times.
                    if (!IsAnchorRow(bar, band)) continue;
                    DrawBand(canvas, viewport, band, bar.Rect, colorOf, dock, rowSlots, standardSlot);
                }
            }
        }
        else
        {
            foreach (var bar in taskBounds.Bars)
            {
                // In this branch the band is keyed by bar.TaskId. The other branch keys by
                // campaignId.
                if (!bands.TryGetValue(bar.TaskId, out var band)) continue;
                if (!IsAnchorRow(bar, band)) continue;
                DrawBand(canvas, viewport, band, bar.Rect, colorOf, dock, rowSlots, standardSlot);
            }
        }
    }

    /// <summary>
    /// แถวที่ใช้วาง band: ถ้าไม่มี row key หรือ band ไม่มี ResourceId ทุกแถวเป็น anchor,
    /// มิฉะนั้นต้องตรงกับ ResourceId ของ band
    /// </summary>
    private static bool IsAnchorRow(TaskBarHit bar, CampaignBand band)
    {
        // int.MinValue marks a bar with no row key, and such a bar anchors any band.
        if (bar.RowKey == int.MinValue) return true;
        return band.ResourceId is not { } res || bar.RowKey == res;
    }

    private void DrawBand(
        SKCanvas canvas,
        Rectangle viewport,
        CampaignBand band,
        SKRect bar,
        Func<string, SKColor> colorOf,
        CampaignBandDock dock,
        IReadOnlyDictionary<int, RowBarSlot> rowSlots,
        RowBarSlot standardSlot)
    {
        // Bars of zero or negative size are skipped before any geometry work.
        if (bar.Width <= 0f || bar.Height <= 0f) return;

        // X culling
        if (bar.Right < viewport.X || bar.Left > viewport.X + viewport.Width) return;

        // A band whose ResourceId has its own row slot uses that slot. All other bands use the
        // standard slot.
        var slot = band.ResourceId is { } res && rowSlots.TryGetValue(res, out var s)
            ? s
            : standardSlot;
        var room = CampaignBandGeometry.Room(slot, dock);
        var rect = CampaignBandGeometry.Resolve(bar, room, dock);

        // Y culling comes after Resolve because the band's vertical position depends on the dock
        // and slot, not only on the bar.
        if (rect.Bottom < viewport.Y || rect.Top > viewport.Y + viewport.Height) return;

        _fillPaint.Color = colorOf(band.CampaignId);
        switch (band.Kind)
        {
            case CampaignBandKind.Start:
                // มุมซ้ายโค้งครึ่งความสูง, มุมขวาเป็นเหลี่ยม
                var r = rect.Height / 2f;
                // The radius is half the band height. For example, an 8 px band gets 4,4 corners,
                // which makes a full semicircle on the left end.
                _startRadii[0] = new SKPoint(r, r);
                _startRadii[3] = new SKPoint(r, r);
                _roundRect.SetRectRadii(rect, _startRadii);
                canvas.DrawRoundRect(_roundRect, _fillPaint);
                break;
            default:
                canvas.DrawRect(rect, _fillPaint);
                break;
        }
    }

    public void Dispose()
    {
        _fillPaint.Dispose();
        _roundRect.Dispose();
    }
}
