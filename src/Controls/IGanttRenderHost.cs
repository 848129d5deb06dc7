/*
 * Renderers read host state through this surface. Nearly every member is a getter. Four void
 * methods are the only calls a renderer can make back into the host.
 */
using System;
using System.Collections.Generic;
using SyncGantt.Components;
using SyncGantt.Models;
using SyncGantt.Services;
using SyncGantt.Services.Lens;

namespace SyncGantt.Controls;

/// <summary>
/// Cross-host contract for the grid renderers (<see cref="BaseLayerRenderer"/> and
/// <see cref="LensPreviewRenderer"/>): the geometry, settings, campaign, preview, and
/// per-frame planning state those paint from, exposed as an interface so the renderers
/// do not reach back into the host's partial-class members.
/// </summary>
internal interface IGanttRenderHost
{
    /// <summary>
    /// IAuxGanttHostContext declares the same name and type, so one host property can satisfy both
    /// interfaces.
    /// </summary>
    GanttChartRenderer Renderer { get; }
    float ScaleFactor { get; }

    /// <summary>
    /// Canvas extents come as logical and device pairs, and the interface sets no link between
    /// them. A renderer must read the pair that matches its coordinate space.
    /// </summary>
    int LogicalCanvasWidth { get; }
    int LogicalCanvasHeight { get; }
    int DeviceCanvasWidth { get; }
    int DeviceCanvasHeight { get; }
    int MaxScrollX { get; }
    int MaxScrollY { get; }
    void ApplyCollapsedCalendarsIfNeeded();
    /// <summary>
    /// CollapsedTaskIds is an ISet, so membership is tested by task id rather than by task
    /// reference.
    /// </summary>
    bool IsTaskTreeMode { get; }
    List<GanttTask> TreeDisplayTasks { get; }
    ISet<int> CollapsedTaskIds { get; }
    List<GanttTask> RenderTasks { get; }
    List<Resource> OrderedResourcesForLayout { get; }
    TaskMoveMode TaskMoveMode { get; }
    /// <summary>
    /// This is a nullable id, so a renderer must handle the case where no task is given.
    /// </summary>
    int? OverlapTopTaskId { get; }
    /// <summary>
    /// This is one of the four void callbacks a renderer may invoke while it paints.
    /// </summary>
    void RequestGridRowHeightSync();
    TaskSelectionService SelectionService { get; }
    MouseEventProcessor MouseProcessor { get; }
    TaskDragHandler DragHandler { get; }
    TaskResizeHandler ResizeHandler { get; }
    LensPreviewController LensController { get; }
    LensPreviewRenderer LensRenderer { get; }
    LensPreviewSettings LensSettings { get; }
    IReadOnlyList<GanttTask> FilterAwareTasks { get; }
    List<GanttTask> DisplayTasks { get; }
    float? SnappedDragBarTop { get; }
    Resource DragDropTargetResource { get; }
    bool DragPreviewFollowsCalendar { get; }
    /// <summary>
    /// The resolver returns a nullable result, so a caller must handle a null preview.
    /// </summary>
    Func<DragPreviewRequest, DragPreviewResult?> DragPreviewResolver { get; }
    bool SuppressMainDragPreview { get; }
    MovableResourceHighlightCoordinator MovableHighlight { get; }
    SplitSetHighlightCoordinator SplitSetHighlight { get; }
    CampaignHighlightCoordinator CampaignHighlight { get; }
    BreakEditCoordinator BreakEdit { get; }
    IWorkCalendarService CalendarService { get; }
    void UpdateSelectionGuideDragState();
    void NotifyViewportChangedIfNeeded();
    double CurrentDensityPerDay { get; }
    bool IsZoomPreviewActive { get; }
}
