namespace SyncGantt.Models.Timeline;

/// <summary>
/// 줌 미리보기의 스케일 계산. 버퍼 조밀도와 현재 뷰 조밀도(일 단위)의 비를
/// 다른 로직·WinForms 없이 검증할 수 있도록 분리했다.
/// </summary>
internal static class ZoomPreviewMath
{
    /// <summary>
    /// Tolerance for treating a computed scale as exactly 1, so floating-point noise from the
    /// density division does not force a resampled blit.
    /// </summary>
    private const double ScaleEpsilon = 1e-9;

    public static double PreviewScale(double bufferDensityPerDay, double currentDensityPerDay)
    {
        // Written as a negated comparison so zero, negative and NaN densities all fall back to
        // identity scale instead of dividing by zero.
        if (!(bufferDensityPerDay > 0))
        {
            return 1.0;
        }

        // Example: buffer at 10 px/day and current view at 20 px/day gives scale 2.0, so the
        // buffer is drawn twice as wide.
        return currentDensityPerDay / bufferDensityPerDay;
    }

    /// <summary>
    /// true이면 미리보기가 현재 뷰와 같은 스케일이라 버퍼 비트맵을 1:1로 blit하면 된다.
    /// </summary>
    public static bool IsIdentityScale(double scale) =>
        Math.Abs(scale - 1.0) < ScaleEpsilon;
}
