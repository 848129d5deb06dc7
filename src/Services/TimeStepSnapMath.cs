namespace SyncGantt.Services;

/// <summary>
/// TimeStep(분 단위 배수) 스냅 공용화 helper. 반복되던
/// <c>anchor.AddMinutes(Math.Round((raw - anchor).TotalMinutes / step) * step)</c>을 단일
/// 소스로 모은다.
/// step &lt;= 0이면 원본 raw를 그대로 반환(0 나눗셈 방지).
/// </summary>
internal static class TimeStepSnapMath
{
    public static DateTime SnapToStep(DateTime raw, DateTime anchor, int stepMinutes)
    {
        if (stepMinutes <= 0)
            return raw;

        // Midpoints round away from zero: with step 15, 22.5 minutes from the anchor snaps to 30.
        double stepped = Math.Round((raw - anchor).TotalMinutes / stepMinutes, MidpointRounding.AwayFromZero) * stepMinutes;
        return anchor.AddMinutes(stepped);
    }
}
