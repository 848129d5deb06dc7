using SkiaSharp;
using SyncGantt.Utils;

namespace SyncGantt.Components;

/// <summary>
/// 바 대비 윤곽선의 순수 수학. 바 색을 배경 위에 바 불투명도로 합성한 유효 색으로 배경과의 구분 여부를 판별한다.
/// </summary>
internal static class BarContrastOutlineMath
{
    /// <summary>
    /// 유효 색과 배경의 최대 채널 절대차가 이 미만이면 비구분으로 판정해 윤곽선을 그린다.
    /// </summary>
    internal const int IndistinctChannelDelta = 12;

    /// <summary>
    /// 윤곽선 색 = Blend(유효 색, 밝은 색→검정/어두운 색→흰색, OutlineBlendFactor).
    /// </summary>
    internal const float OutlineBlendFactor = 0.35f;

    /// <summary>
    /// 바 색이 배경과 비구분이면 윤곽선 색을 산출해 true 를 반환하고, 아니면 false.
    /// </summary>
    public static bool TryResolveOutlineColor(SKColor fill, SKColor backdrop, out SKColor outlineColor)
    {
        // Comparison uses the colour as actually seen; a half-transparent fill over a similar
        // backdrop counts as its blend, not its raw value.
        SKColor effective = CompositeOver(fill, backdrop);

        if (!IsIndistinct(effective, backdrop))
        {
            outlineColor = default;
            return false;
        }

        outlineColor = DeriveOutline(effective);
        return true;
    }

    /// <summary>
    /// 바 색 fill 을 배경 backdrop 위에 그릴 때 비구분인가.
    /// </summary>
    public static bool NeedsOutline(SKColor fill, SKColor backdrop)
    {
        return IsIndistinct(CompositeOver(fill, backdrop), backdrop);
    }

    /// <summary>
    /// 윤곽선 색을 산출한다 — 공식은 TryResolveOutlineColor와 같다.
    /// </summary>
    public static SKColor ResolveOutlineColor(SKColor fill, SKColor backdrop)
    {
        return DeriveOutline(CompositeOver(fill, backdrop));
    }

    private static bool IsIndistinct(SKColor effective, SKColor backdrop)
    {
        int diff = Math.Max(
            Math.Abs(effective.Red - backdrop.Red),
            Math.Max(
                Math.Abs(effective.Green - backdrop.Green),
                Math.Abs(effective.Blue - backdrop.Blue)));

        // Example: effective (100,100,100) against (108,95,100) gives max delta 8 < 12, so an
        // outline is drawn.
        return diff < IndistinctChannelDelta;
    }

    private static SKColor DeriveOutline(SKColor effective)
    {
        // Moves toward black on light colours and white on dark ones so the outline contrasts with
        // the bar itself.
        SKColor target = effective.RelativeLuminance() > 0.5f ? SKColors.Black : SKColors.White;
        // Forced opaque so the outline does not blend back into the backdrop.
        return effective.Blend(target, OutlineBlendFactor).WithAlpha(255);
    }

    private static SKColor CompositeOver(SKColor src, SKColor dst)
    {
        // Opaque fills skip the blend; the result's alpha is otherwise ignored since only RGB is
        // compared.
        if (src.Alpha == 255)
        {
            return src;
        }

        float a = src.Alpha / 255f;

        byte Mix(byte s, byte d, float alpha)
        {
            // Example: s=200, d=100, alpha=0.5 gives 150.
            return (byte)Math.Round((s * alpha) + (d * (1f - alpha)));
        }

        return new SKColor(Mix(src.Red, dst.Red, a), Mix(src.Green, dst.Green, a), Mix(src.Blue, dst.Blue, a));
    }
}
