using SkiaSharp;
using SyncGantt.Components.Skia;

namespace SyncGantt.Components;

/// <summary>
/// Bitmap offscreen della parte di base della griglia temporale, con una finestra che copre la corsa raggiungibile
/// dello scroll. Allo scroll verticale si ridisegnano, quando possibile, solo le strisce scoperte.
/// </summary>
internal sealed class BaseLayerBuffer : IDisposable
{
    /// <summary>
    /// Height of the band at each vertical edge of the body that is always repainted on an
    /// incremental shift, because what is drawn near those edges cannot just be moved with the
    /// pixels.
    /// </summary>
    internal const int BodyEdgeBandHeight = 4;

    private SKBitmap? _bitmap;
    private int _originX;
    private int _originY;
    /// <summary>
    /// Set to -1 so that no header height matches it before the first full rebuild, which forces
    /// the incremental path to be refused until then.
    /// </summary>
    private int _builtHeaderHeight = -1;

    /// <summary>
    /// Bitmap della parte di base, rigenerato solo quando la finestra non copre più il viewport o è segnato come sporco
    /// </summary>
    public SKBitmap? Bitmap => _bitmap;
    /// <summary>
    /// Posizione X, in coordinate del contenuto, dove inizia la finestra del bitmap
    /// </summary>
    public int OriginX => _originX;
    /// <summary>
    /// Posizione Y, in coordinate del contenuto, dove inizia la finestra del bitmap
    /// </summary>
    public int OriginY => _originY;
    /// <summary>
    /// Se il bitmap non rappresenta più il contenuto, fa un ridisegno completo al prossimo passaggio, anche quando
    /// lo scroll resta nella finestra
    /// </summary>
    public bool Dirty { get; set; } = true;

    /// <summary>
    /// Se la finestra del bitmap copre il viewport allo scroll dato, in orizzontale e in verticale
    /// </summary>
    /// <param name="scrollX">Valore di scroll orizzontale corrente</param>
    /// <param name="scrollY">Valore di scroll verticale corrente</param>
    /// <param name="viewportW">Larghezza viewport in pixel</param>
    /// <param name="viewportH">Altezza viewport in pixel, compresi gli header</param>
    /// <param name="bufferOriginX">Inizio orizzontale della finestra già presente nel bitmap</param>
    /// <param name="bufferOriginY">Inizio verticale della finestra già presente nel bitmap</param>
    /// <param name="bufferW">Larghezza del bitmap in pixel</param>
    /// <param name="bufferH">Altezza del bitmap in pixel</param>
    /// <returns><see langword="true"/> se il viewport è interamente nella finestra del bitmap</returns>
    internal static bool IsScrollInBuffer(
        int scrollX, int scrollY, int viewportW, int viewportH,
        int bufferOriginX, int bufferOriginY, int bufferW, int bufferH) =>
        AuxBaseLayerBuffer.Covers(scrollX, viewportW, bufferOriginX, bufferW) &&
        AuxBaseLayerBuffer.Covers(scrollY, viewportH, bufferOriginY, bufferH);

    /// <summary>
    /// Posizione della finestra del bitmap data una posizione di scroll, per la variazione X e per quella Y
    /// </summary>
    /// <param name="scrollX">Valore di scroll orizzontale</param>
    /// <param name="scrollY">Valore di scroll verticale</param>
    /// <param name="viewportW">Larghezza viewport in pixel</param>
    /// <param name="viewportH">Altezza viewport in pixel, compresi gli header</param>
    /// <param name="bufferW">Larghezza del bitmap in pixel</param>
    /// <param name="bufferH">Altezza del bitmap in pixel</param>
    /// <returns>La coppia <c>(originX, originY)</c> dove dovrebbe cominciare la finestra</returns>
    internal static (int OriginX, int OriginY) ComputeBufferOrigin(
        int scrollX, int scrollY, int viewportW, int viewportH, int bufferW, int bufferH) =>
        (AuxBaseLayerBuffer.Origin(scrollX, viewportW, bufferW),
         AuxBaseLayerBuffer.Origin(scrollY, viewportH, bufferH));

    // Corsa raggiungibile di uno scroll: il massimo tra lo scroll massimo noto e quello corrente, più un viewport
    // completo; satura a int.MaxValue
    private static int Reachable(int maxScroll, int scroll, int viewport)
    {
        // Whichever is larger between the known maximum scroll and the current scroll, so the
        // window still covers a scroll position that has gone past a maximum that is out of date.
        int bound = Math.Max(maxScroll, scroll);
        // The check is written as a subtraction so it cannot overflow; for example maxScroll 500
        // and viewport 300 give 800, and with a bound near int.MaxValue the result saturates.
        return bound <= int.MaxValue - viewport ? bound + viewport : int.MaxValue;
    }

    // Lavoro da fare per portare il bitmap allo scroll dato: riuso se la finestra copre già il viewport,
    // spostamento verticale con ridisegno della sola striscia scoperta quando la geometria è invariata e lo
    // spostamento è sicuro, altrimenti ricostruzione completa
    internal static BaseLayerUpdatePlan Plan(
        bool hasBitmap, bool dirty, int bitmapW, int bitmapH, int builtHeaderHeight,
        int scrollX, int scrollY, int viewportW, int viewportH,
        int originX, int originY, int bufferW, int bufferH, int headerHeight,
        bool bodyShiftSafe = true)
    {
        // Reuse needs a bitmap that is clean and that already holds the whole viewport; the window
        // origins are kept unchanged in that case.
        if (hasBitmap && !dirty && IsScrollInBuffer(scrollX, scrollY, viewportW, viewportH,
                originX, originY, bitmapW, bitmapH))
            return new BaseLayerUpdatePlan(BaseLayerUpdateKind.Reuse, originX, originY, 0, 0, 0, 0, 0, 0);

        var (targetOriginX, targetOriginY) = ComputeBufferOrigin(scrollX, scrollY, viewportW, viewportH, bufferW, bufferH);
        var full = new BaseLayerUpdatePlan(
            BaseLayerUpdateKind.FullRebuild, targetOriginX, targetOriginY, 0, 0, 0, 0, 0, 0);

        // The caller reported that elements span several rows, so only a full rebuild is correct.
        if (!bodyShiftSafe)
            return full;

        // La strada incrementale vale solo con un bitmap valido, delle stesse dimensioni, con lo stesso header e la
        // stessa origine orizzontale
        if (!hasBitmap || dirty || bitmapW != bufferW || bitmapH != bufferH || builtHeaderHeight != headerHeight
            || targetOriginX != originX)
            return full;

        // dy is positive when the window moves down; for example origin 100 and target 160 give dy
        // 60, which moves the existing content 60 pixels up.
        int dy = targetOriginY - originY;
        // The header rows are never shifted, so the movable body starts below them; a negative
        // header height is treated as zero.
        int top = Math.Max(0, headerHeight);
        int shiftTop = top + BodyEdgeBandHeight;
        int contentBottom = bufferH - BodyEdgeBandHeight;
        // Only the body between the two edge bands is moved; for example bufferH 600 and header 40
        // leave 600-4-44 = 552 rows.
        int contentHeight = contentBottom - shiftTop;
        // When the shift is zero, or reaches the whole movable height, nothing from the old
        // content would survive, so a full rebuild is used instead of an empty shift.
        if (dy == 0 || contentHeight <= 0 || Math.Abs(dy) >= contentHeight)
            return full;

        int stripHeight = Math.Abs(dy);
        int stripTop;
        int edgeTop;
        if (dy <= 0)
        {
            // scroll verso l'alto: il contenuto scende, la striscia scoperta è in alto sotto l'header e la fascia
            // di bordo in fondo va ridisegnata
            stripTop = top;
            // The band at the bottom edge now holds rows that were moved in from above and must be
            // redrawn.
            edgeTop = bufferH - BodyEdgeBandHeight;
        }
        else
        {
            // scroll verso il basso: il contenuto sale, la striscia scoperta è in fondo e la fascia di bordo sotto
            // l'header va ridisegnata
            stripHeight += BodyEdgeBandHeight;
            stripTop = bufferH - stripHeight;
            // The band under the header now holds content that was moved up against it and must be
            // redrawn.
            edgeTop = top;
        }

        // Verso l'alto la striscia comprende anche la fascia di bordo sotto l'header
        if (dy < 0)
            stripHeight += BodyEdgeBandHeight;
        // The strip and the edge band are in bitmap coordinates; RenderIncremental repaints both
        // through one clip region.
        return new BaseLayerUpdatePlan(BaseLayerUpdateKind.IncrementalVertical,
            targetOriginX, targetOriginY, dy, shiftTop, stripTop, stripHeight, edgeTop, BodyEdgeBandHeight);
    }

    /// <summary>
    /// Porta il bitmap allo scroll dato: lo riusa se basta, sposta il contenuto e ridisegna la sola striscia
    /// scoperta quando possibile, altrimenti lo ridisegna per intero
    /// </summary>
    /// <param name="scrollX">Valore di scroll orizzontale</param>
    /// <param name="scrollY">Valore di scroll verticale</param>
    /// <param name="viewportW">Larghezza viewport in pixel</param>
    /// <param name="viewportH">Altezza viewport in pixel, compresi gli header</param>
    /// <param name="headerHeight">Altezza header in pixel</param>
    /// <param name="reach">Corsa massima nota dello scroll</param>
    /// <param name="render">Il disegno della parte di base sul bitmap</param>
    /// <param name="isBodyShiftSafe">Se restituisce <see langword="false"/>, lo spostamento incrementale lascia il posto a una ricostruzione completa</param>
    /// <returns>Il tipo di aggiornamento eseguito</returns>
    public BaseLayerUpdateKind Ensure(int scrollX, int scrollY, int viewportW, int viewportH,
        int headerHeight, BaseLayerReach reach, RenderBaseLayerDelegate render, Func<bool>? isBodyShiftSafe = null)
    {
        // Checked before any work, so a null delegate cannot leave the origins updated with
        // nothing drawn.
        ArgumentNullException.ThrowIfNull(render);

        // The bitmap is sized to cover the reachable scroll range, so scrolling inside that range
        // reuses it without redrawing.
        int bufferW = AuxBaseLayerBuffer.BufferLength(viewportW, Reachable(reach.MaxScrollX, scrollX, viewportW));
        int bufferH = AuxBaseLayerBuffer.BufferLength(viewportH, Reachable(reach.MaxScrollY, scrollY, viewportH));

        BaseLayerUpdatePlan PlanWith(bool bodyShiftSafe) => Plan(_bitmap != null, Dirty, _bitmap?.Width ?? 0,
            _bitmap?.Height ?? 0, _builtHeaderHeight, scrollX, scrollY, viewportW, viewportH,
            _originX, _originY, bufferW, bufferH, headerHeight, bodyShiftSafe);
        var plan = PlanWith(true);
        // The safety callback is only called when a shift is really planned, so its cost is paid
        // only then.
        if (plan.Kind == BaseLayerUpdateKind.IncrementalVertical && isBodyShiftSafe != null && !isBodyShiftSafe())
            plan = PlanWith(false);

        switch (plan.Kind)
        {
            case BaseLayerUpdateKind.Reuse:
                return plan.Kind;
            case BaseLayerUpdateKind.IncrementalVertical:
                RenderIncremental(plan, bufferW, bufferH, render);
                return plan.Kind;
            default:
                RenderFull(plan, bufferW, bufferH, headerHeight, render);
                // Every other kind falls back to a full rebuild, and that is what gets reported.
                return BaseLayerUpdateKind.FullRebuild;
        }
    }

    private void RenderIncremental(
        BaseLayerUpdatePlan plan, int bufferW, int bufferH, RenderBaseLayerDelegate render)
    {
        // The origins are updated before render so the context it receives describes the new
        // window.
        _originX = plan.OriginX;
        _originY = plan.OriginY;
        // The rows are moved first; the clip that follows limits painting to the uncovered rows,
        // so moved content is never overwritten.
        BitmapVerticalShift.ShiftRows(_bitmap!, plan.ShiftTop, bufferH, -plan.ShiftDy);
        using var repaint = new SKRegion();
        repaint.SetRect(SKRectI.Create(0, plan.StripTop, bufferW, plan.StripHeight));
        if (plan.EdgeBandHeight > 0)
            repaint.Op(SKRectI.Create(0, plan.EdgeBandTop, bufferW, plan.EdgeBandHeight), SKRegionOperation.Union);
        var bands = new RenderBandSet(
            plan.StripTop, plan.StripTop + plan.StripHeight,
            plan.EdgeBandTop, plan.EdgeBandTop + plan.EdgeBandHeight);
        using var canvas = new SKCanvas(_bitmap!);
        int state = canvas.Save();
        canvas.ClipRegion(repaint);
        // Clearing inside the clip keeps old pixels out of the repainted strips, because render
        // may leave parts blank.
        canvas.Clear(SKColors.White);
        // false marks a partial render; -ShiftDy is the pixel offset applied to the content, and
        // the band set lets render skip what lies outside the strips.
        render(canvas, new BaseLayerRenderContext(bufferW, bufferH, _originX, _originY, false, -plan.ShiftDy, bands));
        canvas.RestoreToCount(state);
    }

    private void RenderFull(
        BaseLayerUpdatePlan plan, int bufferW, int bufferH, int headerHeight, RenderBaseLayerDelegate render)
    {
        _originX = plan.OriginX;
        _originY = plan.OriginY;
        // The bitmap is reallocated only when its size changes; otherwise the existing pixels are
        // cleared and drawn over.
        if (_bitmap == null || _bitmap.Width != bufferW || _bitmap.Height != bufferH)
        {
            _bitmap?.Dispose();
            _bitmap = new SKBitmap(bufferW, bufferH, false);
        }

        using var canvas = new SKCanvas(_bitmap);
        canvas.Clear(SKColors.White);
        render(canvas, new BaseLayerRenderContext(bufferW, bufferH, _originX, _originY, true, 0, null));
        // The header height is recorded so that a later change to it forces a full rebuild instead
        // of a shift.
        _builtHeaderHeight = headerHeight;
        Dirty = false;
    }

    public void Dispose()
    {
        _bitmap?.Dispose();
        _bitmap = null;
    }
}
