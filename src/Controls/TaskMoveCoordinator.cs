using System.Drawing.Drawing2D;
using SkiaSharp;
using SyncGantt.Models;
using SyncGantt.Utils;

namespace SyncGantt.Controls;

/// <summary>
/// The drag ghost that carries a task bar between the main chart and the unassigned panel. While
/// the chart drags a bar from the main canvas over the unassigned panel it shows and hides the
/// ghost here. As an application message filter the coordinator also runs the opposite drag: a
/// parked bar pressed in the unassigned panel and dragged onto the main canvas is unparked at the
/// drop position.
/// </summary>
internal sealed class TaskMoveCoordinator : IMessageFilter, IDisposable
{
    private const int WmKeyDown = 0x0100;
    private const int WmMouseMove = 0x0200;
    private const int WmLButtonDown = 0x0201;
    private const int WmLButtonUp = 0x0202;

    private readonly GanttChartControl _owner;
    private GhostWindow? _window;
    private Point? _ghostAnchor;
    private bool _disposed;

    // Unpark drag state: the parked task pressed in the unassigned panel, its grab anchor, the
    // press point, and whether the pointer has moved far enough to count as a drag.
    private int? _unparkTaskId;
    private Point _unparkAnchor;
    private Point _pressPoint;
    private bool _unparkDragging;

    public TaskMoveCoordinator(GanttChartControl owner)
    {
        _owner = owner;
    }

    /// <summary>True while a ghost is shown (it may still be clipped out of sight).</summary>
    public bool IsGhostVisible => _ghostAnchor.HasValue;

    /// <summary>The grab anchor of the shown ghost, in logical pixels; null when no ghost is shown.</summary>
    public Point? GhostAnchor => _ghostAnchor;

    /// <summary>
    /// Shows the ghost of a bar dragged out of the main chart, with its grab point
    /// <paramref name="anchor"/> (logical pixels) under <paramref name="screenPt"/>.
    /// <paramref name="width"/> is the bar width in logical pixels.
    /// </summary>
    public void ShowGhost(GanttTask task, Point screenPt, int width, Point anchor)
    {
        Place(task, true, screenPt, width, _owner.ResolveDragGhostHeight(task.Id, true), anchor, null);
    }

    public void HideGhost()
    {
        _ghostAnchor = null;
        _window?.Hide();
    }

    public bool PreFilterMessage(ref Message m)
    {
        if (_disposed)
        {
            return false;
        }

        switch (m.Msg)
        {
            case WmLButtonDown:
                BeginUnparkPress(Cursor.Position);
                break;
            case WmMouseMove when _unparkTaskId is not null:
                TrackUnparkDrag(Cursor.Position);
                break;
            case WmLButtonUp when _unparkTaskId is not null:
                EndUnparkDrag(Cursor.Position, true);
                break;
            case WmKeyDown when _unparkDragging && ((Keys)(int)m.WParam & Keys.KeyCode) == Keys.Escape:
                // Esc cancels the unpark drag and is consumed, so it does not reach the canvas.
                EndUnparkDrag(Cursor.Position, false);
                return true;
        }

        // Mouse messages always go on, so the unassigned panel still selects and hovers as usual.
        return false;
    }

    private void BeginUnparkPress(Point screenPt)
    {
        _unparkTaskId = null;
        _unparkDragging = false;
        if (_owner.IsReadOnly || !_owner.IsCursorInsideUnassignedCanvas(screenPt))
        {
            return;
        }

        if (_owner.TryHitUnassignedTaskWithAnchor(screenPt) is not (int taskId, Point anchor))
        {
            return;
        }

        _unparkTaskId = taskId;
        _unparkAnchor = anchor;
        _pressPoint = screenPt;
    }

    private void TrackUnparkDrag(Point screenPt)
    {
        int taskId = _unparkTaskId!.Value;
        // A button released outside the application never reaches the filter; the next move
        // without the button ends the drag without a drop.
        if ((Control.MouseButtons & MouseButtons.Left) == 0)
        {
            EndUnparkDrag(screenPt, false);
            return;
        }

        if (!_unparkDragging)
        {
            Size drag = SystemInformation.DragSize;
            var still = new Rectangle(_pressPoint.X - drag.Width / 2, _pressPoint.Y - drag.Height / 2, drag.Width, drag.Height);
            if (still.Contains(screenPt))
            {
                return;
            }

            _unparkDragging = true;
            _owner.BeginUnparkHighlight(taskId);
        }

        GanttTask? task = _owner.UnassignedParking.Find(taskId)?.Task;
        if (task is null || !_owner.IsCursorInsideMainCanvas(screenPt))
        {
            HideGhost();
            return;
        }

        bool isMilestone = _owner.ResolveDragGhostIsMilestone(taskId, false);
        Place(task, false, screenPt,
            _owner.ResolveDragGhostWidth(taskId, false),
            _owner.ResolveDragGhostHeight(taskId, false),
            _unparkAnchor,
            _owner.ResolveUnparkGhostSnapSlot(screenPt, isMilestone));
    }

    private void EndUnparkDrag(Point screenPt, bool drop)
    {
        int taskId = _unparkTaskId!.Value;
        bool wasDragging = _unparkDragging;
        _unparkTaskId = null;
        _unparkDragging = false;
        if (!wasDragging)
        {
            return;
        }

        HideGhost();
        _owner.EndUnparkHighlight();
        if (drop && _owner.IsCursorInsideMainCanvas(screenPt))
        {
            _owner.UnparkTaskFromUnassignedAtDropPosition(taskId, screenPt, _unparkAnchor);
        }
    }

    /// <summary>
    /// Sizes and places the ghost window: logical sizes are scaled to device pixels, the anchor is
    /// kept under the cursor, a snap slot (screen top and height) overrides the vertical placement,
    /// and the window is clipped to the chart's ghost area.
    /// </summary>
    private void Place(GanttTask task, bool fromMain, Point screenPt, int width, int height, Point anchor, (int Top, int Height)? snapSlot)
    {
        float scale = _owner.GhostScaleFactor;
        var bounds = new Rectangle(
            screenPt.X - (int)Math.Round(anchor.X * scale),
            screenPt.Y - (int)Math.Round(anchor.Y * scale),
            Math.Max(1, (int)Math.Round(width * scale)),
            Math.Max(1, (int)Math.Round(height * scale)));
        if (snapSlot is { } slot)
        {
            bounds.Y = slot.Top;
            bounds.Height = Math.Max(1, slot.Height);
        }

        _ghostAnchor = anchor;
        Region? clip = _owner.GhostClipScreenArea.ClipRegion(bounds);
        if (clip is null)
        {
            _window?.Hide();
            return;
        }

        var (fill, progress, style) = _owner.ResolveDragGhostPaint(task.Id, fromMain);
        _window ??= new GhostWindow();
        _window.Present(task, _owner.ResolveDragGhostIsMilestone(task.Id, fromMain), fill, progress, style, scale, bounds, clip);
    }

    public void Dispose()
    {
        _disposed = true;
        HideGhost();
        _window?.Dispose();
        _window = null;
    }

    /// <summary>A borderless, non-activating top-level window that draws the ghost bar.</summary>
    private sealed class GhostWindow : Form
    {
        private const int WsExToolWindow = 0x00000080;
        private const int WsExTransparent = 0x00000020;
        private const int WsExNoActivate = 0x08000000;

        private GanttTask? _task;
        private bool _isMilestone;
        private SKColor _fill;
        private Color _progress;
        private TaskBarStyle? _style;
        private float _scale = 1f;

        public GhostWindow()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            Opacity = 0.8;
            DoubleBuffered = true;
        }

        protected override bool ShowWithoutActivation => true;

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= WsExToolWindow | WsExTransparent | WsExNoActivate;
                return cp;
            }
        }

        public void Present(GanttTask task, bool isMilestone, SKColor fill, SKColor progress, TaskBarStyle style, float scale, Rectangle bounds, Region clip)
        {
            _task = task;
            _isMilestone = isMilestone;
            _fill = fill;
            _progress = progress.ToSystemColor();
            _style = style;
            _scale = scale;
            Bounds = bounds;
            Region? old = Region;
            Region = clip;
            old?.Dispose();
            if (!Visible)
            {
                Show();
            }

            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (_task is null)
            {
                return;
            }

            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            var rect = new Rectangle(0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
            using GraphicsPath shape = _isMilestone ? CreateDiamond(rect) : RoundedRectHelper.CreatePath(
                rect, (int)Math.Round((_style?.GetEffectiveCornerRadius(rect.Height / _scale) ?? 0f) * _scale));
            using (var fillBrush = new SolidBrush(_fill.ToSystemColor()))
            {
                g.FillPath(fillBrush, shape);
            }

            if (!_isMilestone && _task.Progress > 0)
            {
                // The progress part covers the bar's left share, clipped to the bar's outline.
                g.SetClip(shape);
                using var progressBrush = new SolidBrush(_progress);
                g.FillRectangle(progressBrush, 0, 0, (float)(rect.Width * _task.Progress / 100d), ClientSize.Height);
                g.ResetClip();
            }

            if (_style is { HasBorder: true } style)
            {
                using var pen = new Pen(style.BorderColor.ToSystemColor(), Math.Max(1f, style.BorderWidth * _scale));
                g.DrawPath(pen, shape);
            }

            if (!_isMilestone && !string.IsNullOrEmpty(_task.Name))
            {
                Color text = _fill.RelativeLuminance() > 0.5f ? Color.Black : Color.White;
                TextRenderer.DrawText(g, _task.Name, Font, rect, text,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
            }
        }

        private static GraphicsPath CreateDiamond(Rectangle rect)
        {
            var path = new GraphicsPath();
            path.AddPolygon(new[]
            {
                new Point(rect.Left + rect.Width / 2, rect.Top),
                new Point(rect.Right, rect.Top + rect.Height / 2),
                new Point(rect.Left + rect.Width / 2, rect.Bottom),
                new Point(rect.Left, rect.Top + rect.Height / 2),
            });
            return path;
        }
    }
}
