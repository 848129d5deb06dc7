using System.ComponentModel;
using SyncGantt.Models;

namespace SyncGantt.Utils;

/// <summary>
/// 스키마 기타 열(IExtraValues extras)을 바인딩 그리드의 열로 드러내는 읽기 전용 PropertyDescriptor.
/// 값은 컴포넌트의 Extras에서 조회하며, 없으면 빈 문자열을 돌려준다.
/// </summary>
internal sealed class ExtraValuePropertyDescriptor : PropertyDescriptor
{
    private readonly Type _componentType;

    /// <summary>
    /// The key is the descriptor Name and is also the lookup key in Extras; no attributes are
    /// attached.
    /// </summary>
    public ExtraValuePropertyDescriptor(string key, Type componentType) : base(key, null)
    {
        _componentType = componentType;
    }

    public override Type ComponentType => _componentType;

    public override bool IsReadOnly => true;

    public override Type PropertyType => typeof(string);

    public override object GetValue(object component)
    {
        // Components without IExtraValues or without the key show an empty string, never null.
        return component is IExtraValues values && values.Extras.TryGetValue(Name, out string? text)
            ? text
            : string.Empty;
    }

    /// <summary>
    /// Intentionally a no-op, consistent with IsReadOnly, so grid edits are discarded silently.
    /// </summary>
    public override void SetValue(object component, object value)
    {
        // 읽기 전용 — 값을 쓰지 않는다.
    }

    public override bool CanResetValue(object component) => false;

    public override void ResetValue(object component)
    {
    }

    public override bool ShouldSerializeValue(object component) => false;
}
