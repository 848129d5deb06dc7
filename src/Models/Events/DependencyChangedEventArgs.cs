using System.Drawing;
using System.Windows.Forms;

namespace SyncGantt.Models.Events;

/// <summary>의존 관계 변경(추가/수정/삭제) 완료 시 발생.</summary>
public sealed class DependencyChangedEventArgs : EventArgs
{
    public required TaskDependency Link { get; init; }

    /// <summary>
    /// Both ids are read from Link on each access, never stored separately.
    /// </summary>
    public int PredecessorId => Link.PredecessorId;

    public int SuccessorId => Link.SuccessorId;
}

/// <summary>
/// 캔버스에서 의존 관계 화살표를 클릭했을 때 호스트로 전달됩니다.
/// </summary>
public sealed class DependencyClickedEventArgs : EventArgs
{
    public required int PredecessorId { get; init; }

    public required int SuccessorId { get; init; }

    public required MouseButtons Button { get; init; }

    public required Point Location { get; init; }
}
