using SkiaSharp;
using SyncGantt.Models;

namespace SyncGantt.Services
{
    /// <summary>
    /// Operaciones puras de edición masiva sobre <see cref="GanttTask"/>. Sin UI.
    /// </summary>
    public static class BulkTaskEditor
    {
        /// <summary>Desplaza <paramref name="task"/> en <paramref name="delta"/> preservando la duración.</summary>
        public static void ShiftStart(GanttTask task, TimeSpan delta)
        {
            ArgumentNullException.ThrowIfNull(task);
            // A zero shift leaves the task untouched, including its end date.
            if (delta == TimeSpan.Zero) return;
            // Duration is read before StartDate changes so the end can be rebuilt from it.
            var duration = task.Duration;
            task.StartDate += delta;
            task.EndDate = task.StartDate + duration;
        }

        /// <summary>Fija la fecha de inicio a <paramref name="start"/> preservando la duración.</summary>
        public static void SetStart(GanttTask task, DateTime start)
        {
            ArgumentNullException.ThrowIfNull(task);
            // Duration must be captured before the start is overwritten.
            var duration = task.Duration;
            task.StartDate = start;
            task.EndDate = start + duration;
        }

        /// <summary>
        /// Aplica los campos habilitados de <paramref name="spec"/> a la tarea. Solo los
        /// flags Set* activos se escriben; el resto de campos quedan intactos.
        /// SetResourceId requiere <paramref name="resourcesById"/> para resolver el Resource.
        /// </summary>
        public static void ApplyEdit(GanttTask task,
                                     BulkEditSpec spec,
                                     IReadOnlyDictionary<int, Resource>? resourcesById = null)
        {
            ArgumentNullException.ThrowIfNull(task);
            ArgumentNullException.ThrowIfNull(spec);
            if (spec.SetStatus) task.Status = spec.Status;
            if (spec.SetProgress) task.Progress = spec.Progress;
            // A resource id missing from the map, or no map given, silently leaves the assignment
            // unchanged.
            if (spec.SetResourceId && resourcesById != null
                && resourcesById.TryGetValue(spec.ResourceId, out var resource))
                task.AssignResource(resource, 100, 0);
            if (spec.SetColor) task.BarColor = spec.Color;
        }
    }
}
