using System;
using System.Collections.Generic;
using System.Linq;
using NodaTime;
using SyncGantt.Models;

namespace SyncGantt.Services
{
    /// <summary>
    /// 한국 공휴일 프리셋 서비스.
    ///
    /// 양력 고정 공휴일(신정/삼일절/어린이날/현충일/광복절/개천절/한글날/성탄절) 만 제공하며,
    /// 음력 기반 공휴일(설날, 추석), 대체공휴일, 선거일·임시공휴일은 일단 제외되어 있다.
    /// </summary>
    public static class KoreanHolidayPresetService
    {
        /// <summary>지정 연도의 한국 공휴일 예외 엔트리 목록을 생성한다 (DB 저장 없이 반환만).</summary>
        public static List<CalendarException> GetHolidays(int year)
        {
            return new List<CalendarException>
            {
                CreateHoliday("신정",     year, 1, 1),
                CreateHoliday("삼일절",   year, 3, 1),
                CreateHoliday("어린이날", year, 5, 5),
                CreateHoliday("현충일",   year, 6, 6),
                CreateHoliday("광복절",   year, 8, 15),
                CreateHoliday("개천절",   year, 10, 3),
                CreateHoliday("한글날",   year, 10, 9),
                CreateHoliday("성탄절",   year, 12, 25),
            };
        }

        /// <summary>
        /// 프리셋을 캘린더에 일괄 추가한다. 시작일과 종료일이 모두 같은 항목은 중복으로 보고 건너뛴다.
        /// </summary>
        /// <returns>실제로 추가된 공휴일 수.</returns>
        public static int ApplyToCalendar(WorkCalendar calendar, int year)
        {
            // Only fixed solar-calendar dates are returned, so the same eight dates apply to every
            // year.
            var holidays = GetHolidays(year);
            int added = 0;
            foreach (var holiday in holidays)
            {
                // Any existing exception with the same start and end date counts as a duplicate,
                // whatever its name or type, so running this twice for one year adds nothing the
                // second time.
                bool duplicate = calendar.Exceptions.Any(ex =>
                    ex.StartDate == holiday.StartDate && ex.EndDate == holiday.EndDate);
                if (duplicate) continue;
                calendar.Exceptions.Add(holiday);
                added++;
            }
            return added;
        }

        private static CalendarException CreateHoliday(string name, int year, int month, int day)
        {
            // LocalDate throws for a year outside the range NodaTime supports.
            var date = new LocalDate(year, month, day);
            return new CalendarException
            {
                Name = name,
                Type = CalendarExceptionType.PublicHoliday,
                StartDate = date,
                EndDate = date,
                IsWorkingOverride = false
            };
        }
    }
}
