using NodaTime;
using NodaTime.Text;

namespace SyncGantt.Models;

/// <summary>
/// NonWorking is value 0 and the default exception type.
/// </summary>
public enum CalendarExceptionType { NonWorking, Holiday, PublicHoliday }
