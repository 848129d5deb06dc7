using SkiaSharp;

namespace SyncGantt.Controls;

/// <summary>
/// マウス移動によるチラつきを抑えるため、直前にホバー/クリックしたタスクバー
/// （<c>AnchorTaskId</c>）に小さなヒット余白を与えて滑らかに挙動させる抽象化。
/// </summary>
internal sealed class TaskHoverStabilizer
{
    /// <summary>ヒット領域の最小幅は 16px、上下の余白は各 3px。</summary>
    private const float MinimumWidth = 16f;
    private const float VerticalPadding = 3f;

    /// <summary>直前にホバー/クリックしたタスクのID（null なら未記憶）。</summary>
    public int? AnchorTaskId { get; private set; }

    /// <summary>指定バウンズを幅16px以上に左右均等に広げ、上下に3pxの余白を加えた矩形を返す。</summary>
    public static SKRect KeepRect(SKRect bounds)
    {
        // Only bars narrower than 16px are widened; e.g. a 10px bar gains 3px on each side, and
        // wider bars gain nothing across.
        var horizontalPadding = Math.Max(0f, (MinimumWidth - bounds.Width) / 2f);
        return new(
            bounds.Left - horizontalPadding,
            bounds.Top - VerticalPadding,
            bounds.Right + horizontalPadding,
            bounds.Bottom + VerticalPadding);
    }

    /// <summary>
    /// 解決用ヘルパー：
    /// (a) <paramref name="exactHitTaskId"/> が非null → それを <see cref="AnchorTaskId"/> に更新して返す；
    /// (b) アンカーが記憶済みかつそのバウンズの <see cref="KeepRect"/> 内 → 既存アンカーを返す；
    /// (c) いずれでもない → クリアして null を返す。
    /// </summary>
    public int? Resolve(int? exactHitTaskId, int x, int y, TryGetBounds tryGetBounds)
    {
        if (exactHitTaskId.HasValue)
        {
            // An exact hit always wins and becomes the new anchor.
            AnchorTaskId = exactHitTaskId;
            return exactHitTaskId;
        }

        // Without an exact hit, the previous anchor is kept while the cursor stays inside its
        // enlarged rectangle, so small bars don't flicker on and off.
        if (AnchorTaskId is { } anchor
            && tryGetBounds(anchor, x, y, out var bounds)
            && KeepRect(bounds).Contains(x, y))
        {
            return anchor;
        }

        // Leaving the enlarged area, or bounds that can no longer be found, drops the anchor.
        AnchorTaskId = null;
        return null;
    }

    /// <summary>アンカーをクリアする（再生成経路で明示的に呼ぶ）。</summary>
    public void Reset() => AnchorTaskId = null;

    /// <summary>タスクIDに対応するタスクバーのバウンズを取得するデリゲート。</summary>
    internal delegate bool TryGetBounds(int taskId, float x, float y, out SKRect bounds);
}
