using System;
using SkiaSharp;
using SyncGantt.Models;

namespace SyncGantt.Components
{
    /// <summary>
    /// 요약(롤업) 막대의 순수 기하 계산 — Skia 렌더링·WinForms 입력과 독립된 계산.
    /// </summary>
    internal static class SummaryBarGeometry
    {
        #region 단일 상수

        /// <summary>막대 폭이 이 값 이상일 때만 캡 삼각형을 그린다.</summary>
        public const float MinWidthForEndCaps = 14f;

        /// <summary>세로 배율의 기준 높이(<see cref="SlotScale"/>·<see cref="CapScale"/>).</summary>
        private const float BaseSlotHeight = 26f;
        private const float BaseBodyHeight = 8f;

        /// <summary>캡 삼각형의 세로(= 빗변 수직 모서리) 길이, 베이스라인(바디 높이) 기준 px.</summary>
        public const float EndCapSize = 6f;

        /// <summary>토글 아이콘 가로·세로획의 반길이(px).</summary>
        public const float ToggleGlyphHalfSize = 4f;

        /// <summary>토글 사각형의 변 길이(px).</summary>
        public const float ToggleBoxSize = 14f;

        /// <summary>토글 박스 모서리 라운드 반지름(테마에 대응 필드가 없으므로 내장 디자인 상수로 고정).</summary>
        public const float ToggleBoxCornerRadius = 2f;

        /// <summary>캡션과 막대 오른쪽 끝 사이 간격(px).</summary>
        public const float CaptionGap = 6f;

        #endregion

        #region 세로 배율 헬퍼

        /// <summary>
        /// 슬롯 세로를 기준 높이(26)로 나눈 세로 배율.
        /// 빈 rect(비정상 상태)는 배율 0이 되므로 1로 가드한다.
        /// </summary>
        public static float SlotScale(float slotHeight) => slotHeight > 0f ? slotHeight / BaseSlotHeight : 1f;

        /// <summary>
        /// 슬롯에서 본문 막대 사각형을 구한다. <c>slotRect</c>의 폭·왼쪽은 그대로 두고,
        /// top을 <c>4 × 배율</c>만큼 내리고 높이를 <paramref name="barHeight"/> × 배율로 한 사각형을 반환한다.
        /// </summary>
        public static SKRect GetBodyRect(SKRect slotRect, float barHeight)
        {
            var scale = SlotScale(slotRect.Height);
            // For a 26 px slot the scale is 1, so an 8 px bar starts 4 px below the top. For a 52
            // px slot the offset is 8 and the bar is 16.
            return SKRect.Create(slotRect.Left, slotRect.Top + 4f * scale, slotRect.Width, barHeight * scale);
        }

        /// <summary>
        /// 폭 임계값(<see cref="MinWidthForEndCaps"/>)보다 좁은 슬롯이면 <c>false</c> — 캡이 막대 폭의 대부분을
        /// 차지해 평행사변형처럼 보이는 문제 방지.
        /// </summary>
        public static bool ShouldDrawEndCaps(float slotWidth) => slotWidth >= MinWidthForEndCaps;

        /// <summary>
        /// 좌측 캡 삼각형의 세 꼭짓점(Corner=막대 허리 모서리 · Inner=그 바로 밑 점 · Outer=막대 밖 점) 좌표 — 캡 크기·수직 오프셋은 바디 높이(8) 기준 배율로 흡수한다.
        /// </summary>
        public static (SKPoint Corner, SKPoint Inner, SKPoint Outer) GetLeftCapPoints(SKRect body)
        {
            // The cap size follows the body height, not the slot. A 16 px body doubles the cap to
            // 12 px below the body's bottom edge.
            var scale = CapScale(body.Height);
            return (
                new SKPoint(body.Left, body.Bottom),
                new SKPoint(body.Left + EndCapSize * scale, body.Bottom),
                new SKPoint(body.Left, body.Bottom + EndCapSize * scale));
        }

        /// <summary>우측 캡 삼각형의 세 꼭짓점 — <see cref="GetLeftCapPoints"/>의 대칭.
        /// </summary>
        public static (SKPoint Corner, SKPoint Inner, SKPoint Outer) GetRightCapPoints(SKRect body)
        {
            var scale = CapScale(body.Height);
            return (
                new SKPoint(body.Right - EndCapSize * scale, body.Bottom),
                new SKPoint(body.Right, body.Bottom),
                new SKPoint(body.Right, body.Bottom + EndCapSize * scale));
        }

        /// <summary>
        /// An empty body falls back to 1, the same way SlotScale does.
        /// </summary>
        private static float CapScale(float bodyHeight) => bodyHeight > 0f ? bodyHeight / BaseBodyHeight : 1f;

        #endregion

        #region 토글 기하

        /// <summary>
        /// 토글 사각형: 슬롯 왼쪽, 세로 중심은 바디(막대) 중심.
        /// 왼쪽 가장자리는 뷰포트 왼쪽 밖으로 나가지 않도록 클램프한다.
        /// </summary>
        public static SKRect GetToggleBoxRect(SKRect slotRect, float barHeight, float viewportLeft)
        {
            var boxSize = ToggleBoxSize;
            var centerY = GetBodyRect(slotRect, barHeight).MidY;
            // Leaves a 4 px gap to the slot's left edge, but never sits closer than 2 px to the
            // viewport's left edge.
            var boxLeft = Math.Max(slotRect.Left - 4f - boxSize, viewportLeft + 2f);
            return SKRect.Create(boxLeft, centerY - boxSize / 2, boxSize, boxSize);
        }

        /// <summary>토글 히트 판정용 사각형(그린 토글 박스를 3px 넓힌 것).</summary>
        public static SKRect GetToggleHitRect(SKRect toggleBox)
        {
            var rect = toggleBox;
            // Grows each side by 3 px, so a 14 px box becomes a 20 px target.
            rect.Inflate(3, 3);
            return rect;
        }

        #endregion
    }
}
