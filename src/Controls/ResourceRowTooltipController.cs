using SyncGantt.Models;
using SyncGantt.Services;

namespace SyncGantt.Controls;

/// <summary>
/// Grid-side 담당자(Resource) hover tooltip. Extracted from <see cref="GanttGridViewControl"/>.
/// - Own <see cref="ToolTip"/> shown manually next to the cursor.
/// - <see cref="ResourceTooltipHoverPolicy"/> decides show / keep / hide; a move over the
///   same resource keeps the current tooltip.
/// - An empty formatted text is treated as a HIDE.
/// - Dispose unhooks the two grid events, then disposes the tooltip.
/// </summary>
internal sealed class ResourceRowTooltipController : IDisposable
{
    private readonly DataGridView _grid;
    private readonly Func<bool> _isResourceMode;
    private readonly GanttToolTip _toolTip;
    private readonly ResourceTooltipContentService _contentService = new();
    private ResourceTooltipSettings _settings = ResourceTooltipSettings.Default;
    private string? _currentText;
    /// <summary>
    /// Non-null exactly while a tooltip is considered shown; the hover policy compares against it
    /// to decide Keep.
    /// </summary>
    private int? _shownResourceId;

    /// <summary>
    /// Create a new grid resource-tooltip controller bound to <paramref name="grid"/>.
    /// <paramref name="isResourceMode"/> supplies the control's resource-mode state.
    /// </summary>
    public ResourceRowTooltipController(DataGridView grid, Func<bool> isResourceMode)
    {
        _grid = grid ?? throw new ArgumentNullException(nameof(grid));
        _isResourceMode = isResourceMode ?? throw new ArgumentNullException(nameof(isResourceMode));

        // Zero initial delay and no animation because Show is driven manually on every mouse move.
        _toolTip = new GanttToolTip
        {
            InitialDelay = GanttConstants.TooltipInitialDelay,
            ReshowDelay = GanttConstants.TooltipReshowDelay,
            AutoPopDelay = GanttConstants.TooltipAutoPopDelay,
            ShowAlways = true,
            UseAnimation = false,
            UseFading = false
        };

        _grid.MouseMove += OnGridMouseMove;
        _grid.MouseLeave += OnGridMouseLeave;
    }

    /// <summary>Active tooltip content settings (defaults to all-enabled).</summary>
    public ResourceTooltipSettings Settings
    {
        get => _settings;
        set
        {
            _settings = value ?? throw new ArgumentNullException(nameof(value));
            if (!_settings.Enabled)
                HideTooltip();
        }
    }

    /// <summary>Toggle only the tooltip; hides immediately when disabled.</summary>
    public bool Enabled
    {
        get => _settings.Enabled;
        set
        {
            if (_settings.Enabled == value)
                return;

            // Mutates the shared settings instance in place, so anyone holding the same Settings
            // object sees the change.
            _settings.Enabled = value;
            if (!value)
                HideTooltip();
        }
    }

    // Observable state for tests (no async handle; Show/Hide are synchronous).
    internal string? CurrentText => _currentText;
    internal int? ShownResourceId => _shownResourceId;

    private void OnGridMouseMove(object? sender, MouseEventArgs e)
    {
        // Checked before hit-testing so leaving resource mode hides a tooltip left over from
        // before.
        if (!_settings.Enabled || !_isResourceMode())
        {
            HideTooltip();
            return;
        }

        var hit = _grid.HitTest(e.X, e.Y);
        HandleHover(hit.RowIndex);
    }

    private void OnGridMouseLeave(object? sender, EventArgs e)
    {
        HideTooltip();
    }

    internal void HandleHover(int rowIndex)
    {
        var resource = GanttGridViewControl.ResolveResourceAtRow(_grid, rowIndex);
        var action = ResourceTooltipHoverPolicy.Decide(
            _settings.Enabled,
            _isResourceMode(),
            rowIndex,
            resource?.Id,
            _shownResourceId);

        switch (action)
        {
            case ResourceTooltipAction.Show:
                // The policy is given resource?.Id, so Show is assumed to come only with a
                // resolved resource.
                ShowTooltip(resource!);
                break;
            case ResourceTooltipAction.Keep:
                break; // same-owner move: keep the current tooltip (no flicker/jump)
            default:
                HideTooltip();
                break;
        }
    }

    private void ShowTooltip(Resource resource)
    {
        var text = _contentService.FormatResourceTooltip(resource, _settings);
        // An empty formatted text, for example with every field turned off, hides instead of
        // showing a blank box.
        if (string.IsNullOrEmpty(text))
        {
            HideTooltip();
            return;
        }

        // State is recorded before the handle check, so tests and the Keep decision work without a
        // created window.
        _currentText = text;
        _shownResourceId = resource.Id;

        if (!_grid.IsHandleCreated)
            return;

        var anchor = _grid.PointToClient(Cursor.Position);
        // Offset from the cursor so the tooltip does not sit under the pointer and trigger its own
        // leave events.
        _toolTip.Show(text, _grid, anchor.X + GanttConstants.TooltipOffsetX, anchor.Y + GanttConstants.TooltipOffsetY, GanttConstants.TooltipAutoPopDelay);
    }

    private void HideTooltip()
    {
        // Skips the call when nothing is shown, since mouse moves call this often.
        if (_shownResourceId == null)
            return;

        _currentText = null;
        _shownResourceId = null;

        if (_grid.IsHandleCreated)
            _toolTip.Hide(_grid);
    }

    public void Dispose()
    {
        // Events are unhooked before the tooltip is disposed so no handler can reach a disposed
        // ToolTip.
        _grid.MouseMove -= OnGridMouseMove;
        _grid.MouseLeave -= OnGridMouseLeave;
        _toolTip.Dispose();
    }
}
