/*
 * Computes the colour that, drawn at a given alpha over white, blends to the target colour, so the
 * tint keeps a fixed opacity yet shows the requested hue.
 */
using System;
using SkiaSharp;

namespace SyncGantt.Components
{
    /// <summary>
    /// 選択行タブの固定不透明度を、既存の白背景グリッド上で守る配色解決。
    /// </summary>
    internal static class SelectionRowTint
    {
        public static SKColor SolveOverWhite(SKColor target, byte alpha)
        {
            // Alpha 0 returns early because the channel solve would divide by zero.
            if (alpha == 0)
            {
                return target.WithAlpha(0);
            }

            float coverage = alpha / 255f;
            return new SKColor(
                SolveChannel(target.Red, coverage),
                SolveChannel(target.Green, coverage),
                SolveChannel(target.Blue, coverage),
                alpha);
        }

        private static byte SolveChannel(byte target, float coverage)
        {
            float inputCoverage = 1f - coverage;
            // Inverts the blend out = c·a + 255·(1−a). For target 200 at alpha 120 (a≈0.47): (200
            // − 135) / 0.47 ≈ 138.
            float rounded = MathF.Round((target - 255f * inputCoverage) / coverage);
            // Targets darker than white can reach at this alpha solve below 0 and are clamped.
            // Example: at alpha 120, any target below about 135 becomes 0.
            return (byte)Math.Clamp(rounded, 0f, 255f);
        }
    }
}
