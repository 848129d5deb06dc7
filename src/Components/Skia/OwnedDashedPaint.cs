/*
 * Holds an SKPaint together with the dash path effect it currently carries, and disposes both.
 * SetDash swaps in a new effect only when the pattern or the normalized phase changes. The new
 * effect is assigned to the paint before the old one is disposed, so the paint is never left
 * holding a disposed effect.
 */
using SkiaSharp;

namespace SyncGantt.Components.Skia;

/// <summary>
/// Owns the paint and its current native dash effect; repeated adaptive dash updates dispose the predecessor.
/// </summary>
internal sealed class OwnedDashedPaint : IDisposable
{
    private SKPathEffect _ownedDash;
    private float[] _currentDash;
    private float _currentPhase;
    private bool _disposed;

    public SKPaint Paint { get; }

    public OwnedDashedPaint(SKPaint paint, ReadOnlySpan<float> initialDash = default)
    {
        Paint = paint ?? throw new ArgumentNullException(nameof(paint));
        if (initialDash.IsEmpty) return;

        // If the initial dash fails, the paint is disposed here because no instance will exist to
        // release it.
        try { SetDash(initialDash); }
        catch
        {
            Paint.Dispose();
            throw;
        }
    }

    public void SetDash(ReadOnlySpan<float> pattern, float phase = 0)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        // Fewer than two values removes the dash; when no dash is set there is nothing to remove.
        bool usePattern = pattern.Length >= 2;
        if (!usePattern && _ownedDash is null) return;

        float normalizedPhase = 0;
        if (usePattern)
        {
            float cycle = 0;
            foreach (float value in pattern) cycle += value;
            if (cycle > 0)
            {
                // Phase is wrapped into [0, cycle): pattern [4, 2] with phase −1 gives 5.
                normalizedPhase = phase % cycle;
                if (normalizedPhase < 0) normalizedPhase += cycle;
            }
        }

        if (usePattern && _currentDash is not null
            && pattern.SequenceEqual(_currentDash) && normalizedPhase == _currentPhase)
            return;

        // The pattern is copied so the later equality check does not depend on the caller's
        // buffer.
        float[] ownedPattern = usePattern ? pattern.ToArray() : null;
        SKPathEffect next = usePattern ? SKPathEffect.CreateDash(ownedPattern, normalizedPhase) : null;
        SKPathEffect previous = _ownedDash;
        Paint.PathEffect = next;
        _ownedDash = next;
        _currentDash = ownedPattern;
        _currentPhase = normalizedPhase;
        previous?.Dispose();
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        Paint.Dispose();
        _ownedDash?.Dispose();
    }
}
