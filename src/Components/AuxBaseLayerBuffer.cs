namespace SyncGantt.Components;

/// <summary>
/// 補助チャートのベースレイヤキャッシュの幾何。
///
/// <para>バッファ長は表示領域長の 1.5 倍を目安とし、スラックは片側 384px
/// (両側で 768px)を上限とする:
/// <c>min(max(1, length) + min(⌊0.5 × max(1, length)⌋, 768), max(max(1, length), reachable))</c>。</para>
/// </summary>
internal static class AuxBaseLayerBuffer
{
    internal const float Multiplier = 1.5f;
    internal const int MaxSlackPerSide = 384;

    public static int BufferLength(int viewportLength)
    {
        return BufferLength(viewportLength, int.MaxValue);
    }

    /// <summary>
    /// 到達域長を上限としたバッファ長。結果は表示領域長(最小 1)を下回らない。
    /// </summary>
    public static int BufferLength(int viewportLength, int reachableLength)
    {
        int viewport = System.Math.Max(1, viewportLength);
        // Slack is half the viewport, capped at 768: viewport 1000 gives 1500, viewport 2000 gives
        // 2768.
        int slack = System.Math.Min((int)(viewport * 0.5f), 2 * MaxSlackPerSide);

        // int の範囲で飽和させる
        int bySlack = viewport > int.MaxValue - slack ? int.MaxValue : viewport + slack;
        // The reachable length caps the buffer but never pulls it below the viewport.
        return System.Math.Min(bySlack, System.Math.Max(viewport, reachableLength));
    }

    /// <summary>
    /// バッファ原点 = max(0, scroll − (bufferLength − viewportLength)/2)。
    /// </summary>
    public static int Origin(int scroll, int viewportLength, int bufferLength)
    {
        // The slack is split evenly around the view: scroll 500, viewport 1000 and buffer 1500
        // give origin 250.
        return System.Math.Max(0, scroll - (bufferLength - viewportLength) / 2);
    }

    public static bool Covers(int scroll, int viewportLength, int bufferOrigin, int bufferLength)
    {
        if (scroll < bufferOrigin)
        {
            return false;
        }

        // The view counts as covered only if it lies wholly inside [origin, origin + length].
        return !(scroll + viewportLength > bufferOrigin + bufferLength);
    }
}
