using System.Collections.Generic;
using System.Windows.Forms;



namespace SyncGantt.Models;

/// <summary>
/// 마우스 조작(막대·셀 클릭)에 얹는 보조 수식키의 역할별 매핑. 키보드 단축키(create_keymap)와는 별개의 도메인이라
/// 별도 모델로 둔다. 역할마다 수식키 하나를 매핑하고, 마우스로 환원할 역할이 생기면 항목을 추가해 확장한다.
/// </summary>
public sealed class MouseShortcutSettings
{
    /// <summary>
    /// Only roles that have been set are stored. A missing role reads as Keys.None, which means
    /// "never held".
    /// </summary>
    private readonly Dictionary<MouseModifierRole, Keys> _modifiers = new();

    /// <summary>기본 매핑. 셀 토글에 Ctrl, 셀 확장 선택에 Shift, 셀 빼기 선택에 Alt를 부여한다.</summary>
    public static MouseShortcutSettings CreateDefault()
    {
        return new MouseShortcutSettings()
            .SetModifier(MouseModifierRole.ToggleSelection, Keys.Control)
            .SetModifier(MouseModifierRole.ExtendSelection, Keys.Shift)
            .SetModifier(MouseModifierRole.SubtractSelection, Keys.Alt);
    }

    /// <summary>역할에 매핑된 수식키 조합. 미등록이면 Keys.None을 돌려준다.</summary>
    public Keys GetModifier(MouseModifierRole role)
    {
        if (!_modifiers.TryGetValue(role, out Keys keys))
        {
            return Keys.None;
        }

        return keys;
    }

    /// <summary>역할에 수식키 조합을 매핑한다. 수식키 조각(Ctrl/Shift/Alt)만 남기고 트리거 키 조각은 버린다.</summary>
    public MouseShortcutSettings SetModifier(MouseModifierRole role, Keys modifiers)
    {
        // The mask drops the key-code part of the value, so Keys.Control | Keys.A is stored as
        // Keys.Control alone.
        _modifiers[role] = (modifiers & Keys.Modifiers);
        return this;
    }

    /// <summary>해당 역할의 수식키 조합이 완전히 눌려 있는지. 매핑이 비어 있으면 false(아무것에도 묶이지 않은 보조키가 효과를 내지 않게 한다).</summary>
    public bool IsHeld(MouseModifierRole role, Keys activeModifiers)
    {
        Keys required = GetModifier(role);
        // Every required modifier must be down, and extra modifiers are allowed. With Ctrl mapped,
        // Ctrl+Shift still counts as held. A None mapping never matches, because (x & None) ==
        // None would otherwise always be true.
        return required != Keys.None && (activeModifiers & required) == required;
    }

    /// <summary>역할별 셀 선택 수식키(토글·확장·빼기)가 하나라도 눌려 있는지.</summary>
    public bool AnyRoleHeld(Keys activeModifiers)
    {
        return IsHeld(MouseModifierRole.ToggleSelection, activeModifiers)
            || IsHeld(MouseModifierRole.ExtendSelection, activeModifiers)
            || IsHeld(MouseModifierRole.SubtractSelection, activeModifiers);
    }

    /// <summary>깊은 복제. 대화상자에서 편집할 때 원본을 건드리지 않기 위해 쓴다.</summary>
    public MouseShortcutSettings Clone()
    {
        // Keys is a value type, so copying the entries is enough to make the two dictionaries
        // independent.
        MouseShortcutSettings copy = new MouseShortcutSettings();
        foreach (KeyValuePair<MouseModifierRole, Keys> entry in _modifiers)
        {
            copy._modifiers[entry.Key] = entry.Value;
        }

        return copy;
    }
}
