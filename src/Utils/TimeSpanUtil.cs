/*
 * Converts a move unit and an amount to a time span. A week counts as 7 days and a month as a
 * fixed 30 days, and any unrecognized unit gives zero.
 */
using SyncGantt.Models;

namespace SyncGantt.Utils
{
    public static class TimeSpanUtil
    {
        public static TimeSpan FromMoveUnit(MoveUnit unit, int amount)
        {
            return unit switch
            {
                MoveUnit.Second => TimeSpan.FromSeconds(amount),
                MoveUnit.Minute => TimeSpan.FromMinutes(amount),
                MoveUnit.Hour => TimeSpan.FromHours(amount),
                MoveUnit.Day => TimeSpan.FromDays(amount),
                MoveUnit.Week => TimeSpan.FromDays(amount * 7),
                MoveUnit.Month => TimeSpan.FromDays(amount * 30),
                _ => TimeSpan.Zero
            };
        }
    }
}
