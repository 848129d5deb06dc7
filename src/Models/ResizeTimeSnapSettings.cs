using System.Windows.Forms;



namespace SyncGantt.Models;

/// <summary>
/// 막대 크기 조절 시 끝점 시간을 일정 간격에 맞추는 사용자 옵션.
/// </summary>
public sealed class ResizeTimeSnapSettings
{
    private Keys _modifier = Keys.Alt;

    /// <summary>스냅 방식.</summary>
    public TimeSnapMode Mode { get; set; }

    /// <summary>
    /// 스냅 간격(분). 기본값은 10분.
    /// </summary>
    public int StepMinutes { get; set; } = 10;

    /// <summary>
    /// <see cref="TimeSnapMode.ModifierHeld"/>에서 스냅을 켜는 수식키. 수식키 조각만 남긴다. 기본값은 <see cref="Keys.Alt"/>.
    /// <see cref="Keys.None"/>이면 수식키로 스냅이 켜지지 않는다.
    /// </summary>
    public Keys Modifier
    {
        get => _modifier;
        // Only the Ctrl/Shift/Alt bits are kept. A key code assigned here is dropped.
        set => _modifier = value & Keys.Modifiers;
    }

    /// <summary>왼쪽 끝에도 스냅을 적용할지 여부.</summary>
    public bool ApplyToLeftEdge { get; set; }

    /// <summary>현재 눌린 수식키로 스냅이 적용되는지 여부.</summary>
    internal bool IsTriggeredBy(Keys activeModifiers)
    {
        // In ModifierHeld mode, every bit of Modifier must be down, and extra keys are allowed. A
        // None modifier never triggers the snap. Any mode not listed here means no snap.
        return Mode switch
        {
            TimeSnapMode.ModifierHeld => Modifier != Keys.None && (activeModifiers & Modifier) == Modifier,
            TimeSnapMode.Always => true,
            _ => false,
        };
    }

    /// <summary>이 인스턴스의 복제.</summary>
    public ResizeTimeSnapSettings Clone()
    {
        return (ResizeTimeSnapSettings)this.MemberwiseClone();
    }
}
