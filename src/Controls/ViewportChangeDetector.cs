/*
 * Reports whether scroll, zoom scale or canvas width differ from the previous call, and stores
 * them when they do. The fields start at int.MinValue, so the first call returns true unless every
 * argument equals int.MinValue.
 */
namespace SyncGantt.Controls;

/// <summary>
/// 스크롤·줌·캔버스 폭 변화를 감지하여 뷰 좌표를 강제 재계산할지 판단합니다.
/// </summary>
internal sealed class ViewportChangeDetector
{
    private int _lastScrollX = int.MinValue;
    private int _lastScrollY = int.MinValue;
    private int _lastPixelsPerUnit = int.MinValue;
    private int _lastCanvasWidth = int.MinValue;

    public bool HasChanged(int scrollX, int scrollY, int pixelsPerUnit, int canvasWidth)
    {
        if (scrollX == _lastScrollX &&
            scrollY == _lastScrollY &&
            pixelsPerUnit == _lastPixelsPerUnit &&
            canvasWidth == _lastCanvasWidth)
        {
            return false;
        }

        _lastScrollX = scrollX;
        _lastScrollY = scrollY;
        _lastPixelsPerUnit = pixelsPerUnit;
        _lastCanvasWidth = canvasWidth;
        return true;
    }
}
