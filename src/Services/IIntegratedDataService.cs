namespace SyncGantt.Services;

/// <summary>
/// Loads, creates and saves resources together with their tasks and allocations, and analyses
/// resource load.
/// </summary>
public interface IIntegratedDataService
{
}
