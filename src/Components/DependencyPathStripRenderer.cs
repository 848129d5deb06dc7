namespace SyncGantt.Components
{
    using System;
    using System.Collections.Generic;
    using SkiaSharp;
    using SyncGantt.Components.DependencyRouting;
    using SyncGantt.Components.Skia;
    using SyncGantt.Models;
    using SyncGantt.Models.Timeline;
    using SyncGantt.Services;
    using SyncGantt.Utils;

    /// <summary>
    /// Renders the dependency path strip below the timeline in a single fixed-height row (no scroll).
    /// The selected task and its chain predecessors and successors share one row. Dependency arrows connect bars.
    /// Offscreen indicators show when tasks are beyond the viewport. Shows a placeholder when there is no selection.
    /// </summary>
    public sealed class DependencyPathStripRenderer : IAuxChartRenderer, IDisposable, IAuxThemeClient
    {
        /// <summary>
        /// Height of the single strip row.
        /// </summary>
        private const int RowHeight = 52;
        private const int BarHeight = 26;

        /// <summary>
        /// Minimum bar width for rendering.
        /// </summary>
        private const float MinBarWidth = 3f;

        /// <summary>
        /// Horizontal edge padding for arrow anchor points.
        /// </summary>
        private const float EdgePadding = 2f;

        /// <summary>
        /// Minimum gap between arrow endpoints below which the arrow is skipped.
        /// </summary>
        private const float MinArrowHorizontalSpan = 8f;

        /// <summary>
        /// Size of the arrowhead triangle.
        /// </summary>
        private const float ArrowHeadSize = 6f;

        /// <summary>
        /// Vertical height of the offscreen indicator.
        /// </summary>
        private const float IndicatorHeight = 18f;

        /// <summary>
        /// Gap between strip bottom and indicator top.
        /// </summary>
        private const float IndicatorGap = 2f;

        /// <summary>
        /// Horizontal padding inside the indicator box.
        /// </summary>
        private const float IndicatorHPadding = 12f;

        /// <summary>
        /// Inner horizontal text inset of the indicator box.
        /// </summary>
        private const float IndicatorTextInset = 6f;

        /// <summary>
        /// Vertical baseline offset for indicator text.
        /// </summary>
        private const float IndicatorBaselineOffset = 4f;

        /// <summary>
        /// Corner radius of the indicator rounded rect.
        /// </summary>
        private const float IndicatorCornerRadius = 4f;

        // Detail text (Body role) for the "select a task" placeholder.
        private readonly SKPaint _placeholderTextPaint = new SKPaint
        {
            Color = SKColor.Parse("#9AA0AC"),
            TextSize = 12f,
            IsAntialias = true,
            Typeface = GanttFonts.CreateDefault(),
            TextAlign = SKTextAlign.Center,
        };
        private readonly SKPaint _selectedStrokePaint = TaskSelectionBorderPainter.CreatePaint();
        private readonly SKPaint _arrowPaint = new SKPaint
        {
            Color = SKColor.Parse("#2A2F38"),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 1.2f,
            IsAntialias = true,
        };
        private readonly SKPaint _arrowFillPaint = new SKPaint
        {
            Color = SKColor.Parse("#2A2F38"),
            Style = SKPaintStyle.Fill,
            IsAntialias = true,
        };
        private readonly SKPaint _rowSeparatorPaint = new SKPaint
        {
            Color = SKColor.Parse("#F2F4F7"),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 0.5f,
        };

        // Offscreen indicators.
        private readonly SKPaint _indicatorBgPaint = new SKPaint
        {
            Color = SKColor.Parse("#D97706").WithAlpha(40),
            Style = SKPaintStyle.Fill,
            IsAntialias = true,
        };
        private readonly SKPaint _indicatorTextPaint = new SKPaint
        {
            Color = SKColor.Parse("#92400E"),
            TextSize = 11f,
            IsAntialias = true,
            Typeface = GanttFonts.CreateBold(),
        };
        private AuxGanttMessageSettings _messages = AuxGanttMessageSettings.Default;

        private readonly IDependencyChainBuilder _chainBuilder;
        private readonly TaskBarPainter _taskBarPainter;
        private readonly TaskCaptionRenderer _taskCaptionRenderer;
        private SKTypeface? _ownedPlaceholderTypeface; // Owned by the renderer; disposed in Dispose.
        private SKTypeface? _ownedIndicatorTypeface;

        // Cache chain result keyed by (selectedId, taskCount, firstTaskId, lastTaskId)
        private OrderGanttChain? _cachedChain;
        private int? _cachedSelectedId;
        private int _cachedTaskCount;
        private int _cachedFirstTaskId;
        private int _cachedLastTaskId;

        // Track task bar rects for hit testing and arrow drawing
        private readonly List<TaskBarRect> _taskBarRects = new List<TaskBarRect>();
        private readonly Dictionary<int, SKRect> _rectById = new Dictionary<int, SKRect>();

        // Drawn dependency line x-ranges, used to keep offscreen indicator boxes off them
        private readonly List<(float MinX, float MaxX)> _drawnLineSpans = new();

        // Reusable single-element buffer for the selected task (avoids per-frame allocation)
        private readonly GanttTask[] _selectedTaskBuffer = new GanttTask[1];
        private bool _disposed;

        /// <summary>
        /// Without a builder the renderer uses a new DependencyChainBuilder; passing one lets tests
        /// control the chain.
        /// </summary>
        public DependencyPathStripRenderer(IDependencyChainBuilder? chainBuilder = null)
        {
            _chainBuilder = chainBuilder ?? new DependencyChainBuilder();
            _taskBarPainter = new TaskBarPainter
            {
                // Pin the contrast backdrop to the white render surface.
                ContrastBackdrop = SKColors.White,
            };
            _taskCaptionRenderer = new TaskCaptionRenderer();
        }

        /// <summary>
        /// Applies the panel's color theme to arrows, separators, indicators and the bar contrast backdrop.
        /// </summary>
        void IAuxThemeClient.ApplyTheme(ChartColorTheme theme)
        {
            _arrowPaint.Color = theme.DepBadgeBg;
            _arrowFillPaint.Color = theme.DepBadgeBg;
            _rowSeparatorPaint.Color = theme.HeaderGridColor;
            // Indicator text colour is not themed here, only the background, which keeps the same
            // alpha of 40.
            _indicatorBgPaint.Color = theme.OrderAccent.WithAlpha(40);
            // The theme surface takes the place of the white backdrop set in the constructor, for
            // bar contrast against the real panel colour.
            _taskBarPainter.ContrastBackdrop = theme.Surface;
        }

        /// <summary>
        /// Gets or sets the caption display settings applied to task bars in the strip.
        /// </summary>
        public TaskCaptionSettings TaskCaptionSettings
        {
            get => _taskCaptionRenderer.Settings;
            set => _taskCaptionRenderer.Settings = value;
        }

        /// <summary>Gets or sets the bar style applied to task bars in the strip.</summary>
        public TaskBarStyle TaskBarStyle
        {
            get => _taskBarPainter.Style;
            set => _taskBarPainter.Style = value;
        }

        /// <summary>Gets or sets the progress bar layout used by the task bar painter.</summary>
        public ProgressBarLayout ProgressBarLayout
        {
            get => _taskBarPainter.ProgressBarLayout;
            set => _taskBarPainter.ProgressBarLayout = value;
        }

        /// <summary>
        /// Gets or sets messages rendered by this auxiliary chart.
        /// </summary>
        public AuxGanttMessageSettings Messages
        {
            get => _messages;
            // Null falls back to the defaults, so Messages never returns null.
            set => _messages = value ?? AuxGanttMessageSettings.Default;
        }

        /// <summary>
        /// Applies host font settings to this dependency strip (AuxLabel scope).
        /// </summary>
        internal void ApplyFontSettings(GanttFontSettings settings)
        {
            // AuxLabel scope: placeholder text and offscreen indicator boxes.
            var detail = GanttFontResolver.Resolve(settings, GanttFontScope.AuxLabel);
            // The paints are rebuilt only for a custom font, or to go back from one; with the
            // built-in default and no owned typeface the initial paints stay as they are.
            if (!detail.IsBuiltInDefault || _ownedPlaceholderTypeface is not null)
            {
                var body = GanttTypography.WithRole(detail, GanttTypographyRole.Body);
                _placeholderTextPaint.SwapOwnedTypeface(ref _ownedPlaceholderTypeface, body);
                _placeholderTextPaint.TextSize = body.Size;
                // When the settings give no colour, the built-in colours are used again, so an
                // earlier custom colour does not stay behind.
                _placeholderTextPaint.Color = detail.Color ?? SKColor.Parse("#9AA0AC");

                var caption = GanttTypography.WithRole(detail, GanttTypographyRole.Header);
                _indicatorTextPaint.SwapOwnedTypeface(ref _ownedIndicatorTypeface, caption);
                _indicatorTextPaint.TextSize = caption.Size;
                _indicatorTextPaint.Color = detail.Color ?? SKColor.Parse("#92400E");
            }

            // The caption renderer gets the full settings every time, not only when the label font
            // is custom.
            _taskCaptionRenderer.ApplyFontSettings(settings);
        }

        /// <summary>
        /// Renders the dependency path strip with the chain's task bars in a single fixed row.
        /// </summary>
        /// <param name="canvas">Canvas for drawing operations.</param>
        /// <param name="viewport">Viewport rectangle for drawing.</param>
        /// <param name="syncState">Current sync state.</param>
        /// <param name="scrollY">Current vertical scroll position.</param>
        public void Render(
            SKCanvas canvas,
            SKRect viewport,
            AuxChartSyncState syncState,
            int scrollY)
        {
            if (canvas == null)
            {
                return;
            }

            if (_disposed)
            {
                return;
            }

            // The chain must be current before the empty-selection check below, so a selection
            // change switches between placeholder and bars on the same frame.
            this.EnsureChain(syncState);
            // Rects and line spans are per-frame state; arrows and indicators read them later in
            // this frame, so they must be cleared before any bar is drawn.
            this._taskBarRects.Clear();
            this._rectById.Clear();
            this._drawnLineSpans.Clear();

            if (this._cachedChain == null || this._cachedChain.SelectedTask == null)
            {
                // Show placeholder message
                var centerY = viewport.Top + (viewport.Height / 2f) + 4f;
                this.DrawCenteredMessage(canvas, this._messages.OrderGanttPlaceholderDepsText, viewport, centerY);
                return;
            }

            // The placeholder needs no time scale, so it is drawn before this check; with a
            // selection but no scale nothing is drawn at all.
            if (syncState.Scale == null)
            {
                return;
            }

            // Single row origin
            var rowTop = (int)viewport.Top - scrollY;

            // Draw row separator at the bottom of the single row
            canvas.DrawLine(viewport.Left, rowTop + RowHeight, viewport.Right, rowTop + RowHeight, this._rowSeparatorPaint);

            // Draw all chain task bars into the single row
            this.DrawTasksSingleRow(canvas, viewport, syncState, this._cachedChain.Predecessors, highlightSelected: false);
            // Successors are drawn after predecessors and the selected task last, so the selected
            // bar and its border paint over any overlapping chain bar.
            this.DrawTasksSingleRow(canvas, viewport, syncState, this._cachedChain.Successors, highlightSelected: false);
            // The one-slot buffer lets the selected task reuse DrawTasksSingleRow without
            // allocating a list each frame; it keeps a reference to the last selected task between
            // frames.
            this._selectedTaskBuffer[0] = this._cachedChain.SelectedTask;
            this.DrawTasksSingleRow(canvas, viewport, syncState, this._selectedTaskBuffer, highlightSelected: true);

            // Draw dependency arrows (clipped to strip viewport)
            this.DrawDependencyArrows(canvas, viewport);

            // Draw offscreen indicators
            this.DrawOffscreenIndicators(canvas, viewport, syncState);
        }

        /// <summary>
        /// Gets the fixed height of the dependency path strip.
        /// </summary>
        public int GetContentHeight(AuxChartSyncState syncState)
        {
            return RowHeight;
        }

        /// <summary>
        /// Gets the current chain (for testing).
        /// </summary>
        public OrderGanttChain? CurrentChain => this._cachedChain;

        /// <summary>
        /// Gets the tooltip text for the given position.
        /// </summary>
        public string? GetTooltipText(int x, int y, AuxChartSyncState syncState, int scrollY)
        {
            return null; // Not needed for the dependency path strip
        }

        /// <summary>
        /// Clears all cached data.
        /// </summary>
        public void InvalidateData()
        {
            this._cachedChain = null;
            this._cachedSelectedId = null;
            // Setting the count to -1 alone would not force a rebuild; nulling the cached chain is
            // what makes EnsureChain rebuild on the next render.
            this._cachedTaskCount = -1;
        }

        public bool DrawsOwnNonWorkingBackground => false;

        private void DrawCenteredMessage(SKCanvas canvas, string text, SKRect viewport, float centerY)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            canvas.DrawText(text, viewport.MidX, centerY, this._placeholderTextPaint);
        }

        private void EnsureChain(AuxChartSyncState syncState)
        {
            var selectedId = syncState.SelectedTask?.Id;
            var allTasks = syncState.Tasks;
            var taskCount = allTasks.Count;
            // Sentinel -1 stands for "no tasks"; a real task id of -1 at either end would make an
            // empty list and that list compare equal in the cache key.
            var firstId = taskCount > 0 ? allTasks[0].Id : -1;
            var lastId = taskCount > 0 ? allTasks[taskCount - 1].Id : -1;

            // The cache key looks only at the selection, the task count and the first and last
            // ids, so edits to dates or links in middle tasks keep the old chain until
            // InvalidateData runs.
            if (this._cachedChain != null &&
                this._cachedSelectedId == selectedId &&
                this._cachedTaskCount == taskCount &&
                this._cachedFirstTaskId == firstId &&
                this._cachedLastTaskId == lastId)
            {
                return;
            }

            this._cachedChain = this._chainBuilder.Build(selectedId, allTasks);
            this._cachedSelectedId = selectedId;
            this._cachedTaskCount = taskCount;
            this._cachedFirstTaskId = firstId;
            this._cachedLastTaskId = lastId;
        }

        /// <summary>
        /// Draws tasks in a single fixed row (no scroll). All tasks are vertically centered.
        /// </summary>
        /// <param name="canvas">Canvas for drawing operations.</param>
        /// <param name="viewport">Viewport rectangle for drawing.</param>
        /// <param name="syncState">Current sync state.</param>
        /// <param name="tasks">Tasks to draw (read-only list for direct indexing).</param>
        /// <param name="highlightSelected">Whether to highlight selected tasks.</param>
        private void DrawTasksSingleRow(
            SKCanvas canvas,
            SKRect viewport,
            AuxChartSyncState syncState,
            IReadOnlyList<GanttTask> tasks,
            bool highlightSelected)
        {
            if (tasks.Count == 0)
            {
                return;
            }

            var scale = syncState.Scale;
            var scrollX = syncState.ScrollX;
            var ppu = AuxChartProjection.GetPixelsPerUnit(syncState);

            // Center bars vertically within the viewport
            var barTop = viewport.Top + ((viewport.Height - BarHeight) / 2f);
            var barBottom = barTop + BarHeight;

            for (var i = 0; i < tasks.Count; i++)
            {
                var task = tasks[i];
                var barX = scale.DateToPixel(task.StartDate, viewport.Left, ppu, scrollX);
                var barEndX = scale.DateToPixel(task.EndDate, viewport.Left, ppu, scrollX);
                // Bars are at least MinBarWidth wide, so a task with equal or reversed dates still
                // gets a visible 3 px bar.
                var barWidth = Math.Max(barEndX - barX, MinBarWidth);
                // Milestones take their rect from TaskBarShapeHelper instead of the computed
                // width; only the visibility test below uses the 3 px minimum.
                var barRect = task.IsMilestoneEffective
                    ? TaskBarShapeHelper.GetMilestoneRect(barX, barTop, BarHeight, IndicatorHeight)
                    : new SKRect(barX, barTop, barX + barWidth, barBottom);

                // The rect is recorded before the visibility test, so arrows can still run to bars
                // that lie outside the viewport; the clip in DrawDependencyArrows trims them.
                this._rectById[task.Id] = barRect;

                // Skip if not visible
                if (barX + barWidth < viewport.Left || barX > viewport.Right)
                {
                    continue;
                }

                // The pipeline paints the bar + caption.
                TaskBarPaintingPipeline.Paint(
                    canvas, task, barRect, this._taskBarPainter, this._taskCaptionRenderer,
                    null, null, null, false,
                    BarFillMode.Full, null, false);

                // Draw selection border for the selected task
                if (highlightSelected)
                {
                    TaskSelectionBorderPainter.Draw(canvas, task, barRect, this._selectedStrokePaint, this._taskBarPainter.Style);
                }

                // Only bars that were painted are added, so TaskBarRects holds visible bars and
                // _rectById holds every chain bar.
                this._taskBarRects.Add(new TaskBarRect(task, barRect, 0));
            }
        }

        private void DrawDependencyArrows(SKCanvas canvas, SKRect viewport)
        {
            if (this._cachedChain == null || this._cachedChain.Dependencies.Count == 0)
            {
                return;
            }

            using var _ = new ClipScope(canvas, viewport);

            foreach (var dep in this._cachedChain.Dependencies)
            {
                // A dependency whose ends are not both in the chain has no rect and is skipped
                // without drawing anything.
                if (!this._rectById.TryGetValue(dep.PredecessorId, out var predRect) ||
                    !this._rectById.TryGetValue(dep.SuccessorId, out var succRect))
                {
                    continue;
                }

                var (sx, sy, ex, ey) = GetEndpoints(dep.Type, predRect, succRect);

                // Skip drawing if arrow is too tiny (bars overlapping or very close)
                if (Math.Abs(ex - sx) < MinArrowHorizontalSpan && Math.Abs(ey - sy) < MinArrowHorizontalSpan)
                {
                    continue;
                }

                // Skip drawing if the bars overlap for this dependency type.
                if (BarsOverlap(dep.Type, predRect, succRect))
                {
                    continue;
                }

                // Build orthogonal path
                this.DrawOrthogonalPath(canvas, sx, sy, ex, ey);

                // Draw arrowhead
                var arrowDirX = DependencyDrawingContext.GetArrowDirX(dep.Type);
                ArrowHeadDrawer.Draw(canvas, ex, ey, arrowDirX, 0f, ArrowHeadSize,
                    ArrowHeadStyle.Filled, this._arrowFillPaint, null);
                // Only arrows that were drawn are recorded, so the indicator boxes move aside only
                // for lines that are really on screen.
                this._drawnLineSpans.Add((Math.Min(sx, ex), Math.Max(sx, ex)));
            }
        }

        private bool AnyLineCrossesX(float left, float right)
        {
            for (var i = 0; i < this._drawnLineSpans.Count; i++)
            {
                var span = this._drawnLineSpans[i];
                // Ranges are closed, so a line that only touches a box edge still counts as
                // crossing it.
                if (span.MaxX >= left && span.MinX <= right)
                {
                    return true;
                }
            }

            return false;
        }

        private void DrawOffscreenIndicators(
            SKCanvas canvas,
            SKRect viewport,
            AuxChartSyncState syncState)
        {
            if (this._cachedChain == null || syncState.Scale is null)
            {
                return;
            }

            var (leftCount, rightCount) = CountOffscreenForChain(this._cachedChain, viewport, syncState);

            if (leftCount > 0)
            {
                // Position at left edge, go right
                var lIndicatorText = $"◀ {leftCount}";
                // Box width follows the text: measured width plus 12 px padding, and the text
                // starts 6 px in, so about 6 px is left free on each side.
                var lIndicatorW = this._indicatorTextPaint.MeasureText(lIndicatorText) + IndicatorHPadding;
                var lRight = viewport.Left + lIndicatorW;
                this.DrawIndicatorBox(canvas, viewport, viewport.Left, lRight, lIndicatorText);
            }

            if (rightCount > 0)
            {
                // Position at right edge, go left
                var rIndicatorText = $"{rightCount} ▶";
                var rIndicatorW = this._indicatorTextPaint.MeasureText(rIndicatorText) + IndicatorHPadding;
                var rLeft = viewport.Right - rIndicatorW;
                this.DrawIndicatorBox(canvas, viewport, rLeft, viewport.Right, rIndicatorText);
            }
        }

        private void DrawIndicatorBox(SKCanvas canvas, SKRect viewport, float left, float right, string text)
        {
            // Which dependency lines collide depends on the arrows drawn earlier this frame, so
            // indicators must be drawn after DrawDependencyArrows.
            var (boxTop, boxBottom) = ResolveIndicatorBoxY(viewport, this.AnyLineCrossesX(left, right));
            canvas.DrawRoundRect(
                new SKRect(left, boxTop, right, boxBottom),
                IndicatorCornerRadius,
                IndicatorCornerRadius,
                this._indicatorBgPaint);
            // Centered text baseline for vertically-centered indicator box
            var midY = (boxTop + boxBottom) / 2f;
            canvas.DrawText(text, left + IndicatorTextInset, midY + IndicatorBaselineOffset, this._indicatorTextPaint);
        }

        /// <summary>
        /// Picks the indicator-box vertical placement: centered in the viewport normally, but when a
        /// dependency line crosses the box's x-range the box moves below the task bar band, at most
        /// 2 px above the viewport bottom and never above the viewport center.
        /// </summary>
        internal static (float Top, float Bottom) ResolveIndicatorBoxY(SKRect viewport, bool collidesWithLine)
        {
            var centeredTop = viewport.Top + (viewport.Height / 2f);
            if (!collidesWithLine)
            {
                return (centeredTop - (IndicatorHeight / 2f), centeredTop + (IndicatorHeight / 2f));
            }

            // Below the centered task bar with a 2 px gap, or pinned 2 px above the viewport bottom,
            // whichever is higher; never above the viewport center.
            var lowerTop = Math.Min(
                viewport.Top + ((viewport.Height + BarHeight) / 2f) + 2f,
                viewport.Bottom - 2f - IndicatorHeight);
            // With a short viewport the center bound wins, and the box may then reach past the
            // viewport bottom.
            var boxTop = Math.Max(lowerTop, centeredTop + 2f);
            return (boxTop, boxTop + IndicatorHeight);
        }

        /// <summary>
        /// Counts how many of the chain's predecessor, successor and selected tasks lie fully
        /// left or right of the strip viewport.
        /// </summary>
        internal static (int LeftCount, int RightCount) CountOffscreenForChain(
            OrderGanttChain chain, SKRect viewport, AuxChartSyncState syncState)
        {
            var leftCount = 0;
            var rightCount = 0;
            CountOffscreen(chain.Predecessors, viewport, syncState, ref leftCount, ref rightCount);
            CountOffscreen(chain.Successors, viewport, syncState, ref leftCount, ref rightCount);
            // The selected task is counted too, so the markers can be non-zero even when the chain
            // has no predecessors or successors.
            if (chain.SelectedTask != null)
            {
                CountOffscreenTask(chain.SelectedTask, viewport, syncState, ref leftCount, ref rightCount);
            }

            return (leftCount, rightCount);
        }

        internal static void CountOffscreen(
            IReadOnlyList<GanttTask> tasks, SKRect viewport, AuxChartSyncState syncState, ref int leftCount, ref int rightCount)
        {
            for (var i = 0; i < tasks.Count; i++)
            {
                CountOffscreenTask(tasks[i], viewport, syncState, ref leftCount, ref rightCount);
            }
        }

        private static void CountOffscreenTask(
            GanttTask t, SKRect viewport, AuxChartSyncState syncState, ref int leftCount, ref int rightCount)
        {
            var scale = syncState.Scale;
            // The scale is read without a null check; callers here run only after the scale has
            // been checked for null.
            var ppu = AuxChartProjection.GetPixelsPerUnit(syncState);
            var barX = scale.DateToPixel(t.StartDate, viewport.Left, ppu, syncState.ScrollX);
            var barEndX = scale.DateToPixel(t.EndDate, viewport.Left, ppu, syncState.ScrollX);
            // A task counts as left only when its end is left of the viewport and as right only
            // when its start is past it; a bar that spans the viewport counts as neither.
            if (barEndX < viewport.Left)
            {
                leftCount++;
            }
            else if (barX > viewport.Right)
            {
                rightCount++;
            }
        }

        /// <summary>
        /// Checks if bars overlap based on dependency type.
        /// </summary>
        internal static bool BarsOverlap(DependencyType type, SKRect pr, SKRect sr)
        {
            return type switch
            {
                DependencyType.FS => sr.Left < pr.Right - 1f,        // Successor starts before predecessor ends
                DependencyType.SS => Math.Abs(sr.Left - pr.Left) < 8f, // Both start at same edge
                DependencyType.FF => Math.Abs(sr.Right - pr.Right) < 8f, // Both end at same edge
                DependencyType.SF => pr.Left < sr.Right + 1f && pr.Right > sr.Left - 1f, // Bars intersect
                _ => false,
            };
        }

        internal static (float SX, float SY, float EX, float EY) GetEndpoints(
            DependencyType type,
            SKRect pr,
            SKRect sr)
        {
            // Anchor endpoints just outside each bar's edge by EdgePadding.
            return type switch
            {
                DependencyType.FS => (pr.Right + EdgePadding, pr.MidY, sr.Left - EdgePadding, sr.MidY), // finish to start
                DependencyType.SS => (pr.Left - EdgePadding, pr.MidY, sr.Left - EdgePadding, sr.MidY),  // start to start
                DependencyType.FF => (pr.Right + EdgePadding, pr.MidY, sr.Right + EdgePadding, sr.MidY), // finish to finish
                DependencyType.SF => (pr.Left - EdgePadding, pr.MidY, sr.Right + EdgePadding, sr.MidY),  // start to finish
                _ => (pr.Right + EdgePadding, pr.MidY, sr.Left - EdgePadding, sr.MidY),
            };
        }

        private void DrawOrthogonalPath(
            SKCanvas canvas,
            float sx,
            float sy,
            float ex,
            float ey)
        {
            // Skip if endpoints are too close (arrow too small to draw)
            if (Math.Abs(sx - ex) < 0.5f && Math.Abs(sy - ey) < 0.5f)
            {
                return;
            }

            // Orthogonal path: horizontal → vertical → horizontal (Manhattan route)
            var midX = (sx + ex) / 2f;
            canvas.DrawLine(sx, sy, midX, sy, this._arrowPaint);
            canvas.DrawLine(midX, sy, midX, ey, this._arrowPaint);
            canvas.DrawLine(midX, ey, ex, ey, this._arrowPaint);
        }

        /// <summary>
        /// Releases all native Skia resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose runs once; after it Render returns early, so the paints disposed here are
            // never used again.
            if (this._disposed)
            {
                return;
            }

            this._placeholderTextPaint.Dispose();
            this._selectedStrokePaint.Dispose();
            this._taskBarPainter.Dispose();
            this._taskCaptionRenderer.Dispose();
            this._arrowPaint.Dispose();
            this._arrowFillPaint.Dispose();
            this._rowSeparatorPaint.Dispose();
            this._indicatorBgPaint.Dispose();
            this._indicatorTextPaint.Dispose();
            // Only typefaces made by ApplyFontSettings are disposed here; the ones set in the
            // paint initialisers are not tracked by these fields.
            this._ownedPlaceholderTypeface?.Dispose();
            this._ownedIndicatorTypeface?.Dispose();
            this._cachedChain = null;
            this._disposed = true;
        }

        /// <summary>
        /// Represents a task bar for hit testing.
        /// </summary>
        internal sealed record TaskBarRect(GanttTask Task, SKRect Rect, int Row);

        /// <summary>
        /// Gets the task bar rectangles (for testing hit testing).
        /// </summary>
        internal IReadOnlyList<TaskBarRect> TaskBarRectsForTesting => this._taskBarRects;

        /// <summary>
        /// Gets the task rect map for testing.
        /// </summary>
        internal IReadOnlyDictionary<int, SKRect> RectByIdForTesting => this._rectById;
    }
}
