using SyncGantt.Models;

namespace SyncGantt.Components;

/// <summary>
/// Condizioni per cui l'aggiornamento per traslazione verticale della parte di base è sicuro. Gli elementi che
/// attraversano più righe (task disegnati su più righe o collegamenti di dipendenza) non restano corretti con una
/// semplice traslazione di pixel
/// </summary>
internal static class BaseLayerShiftSafety
{
    /// <summary>
    /// Se il body può essere aggiornato per traslazione verticale riutilizzando il bitmap esistente
    /// </summary>
    /// <param name="showDependencyLinks">Se i collegamenti di dipendenza sono visibili</param>
    /// <param name="tasks">I task visualizzati</param>
    /// <param name="someTaskDrawnInSeveralRows">Se almeno un task è disegnato su più righe</param>
    /// <returns><see langword="true"/> se la traslazione è sicura</returns>
    public static bool CanShiftBody(
        bool showDependencyLinks, IReadOnlyList<GanttTask>? tasks, bool someTaskDrawnInSeveralRows)
    {
        // Un task disegnato su più righe non resta corretto con la sola traslazione
        if (someTaskDrawnInSeveralRows)
            return false;

        // Senza collegamenti di dipendenza visibili non c'è altro da verificare
        if (!showDependencyLinks)
            return true;
        // With no task list there are no links to look at.
        if (tasks == null)
            return true;
        for (int i = 0; i < tasks.Count; i++)
        {
            // A single visible dependency link is enough to rule out the shift, because links can
            // cross rows.
            if (tasks[i].DependencyLinks.Count > 0)
                return false;
        }

        // Nessun task ha dipendenze
        return true;
    }
}
