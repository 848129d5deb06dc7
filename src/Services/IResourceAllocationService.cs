namespace SyncGantt.Services;

/// <summary>
/// Allocates resources to tasks and checks their load.
/// </summary>
public interface IResourceAllocationService
{
}
