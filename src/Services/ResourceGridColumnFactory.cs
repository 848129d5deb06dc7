/*
 * Turns a list of grid column specs into sortable, filterable WinForms text columns for resource
 * grids. A null or empty spec list is replaced by a fixed five-column default. Each spec becomes
 * either an extra-key column or a column for a predefined Resource field. For a predefined field,
 * the lookup table supplies the property name, header, widths, format and alignment. Spec values
 * override those defaults only when they are positive widths or non-blank headers.
 */
using System.Windows.Forms;
using SyncGantt.Components.DataGridViewAutoFilter;
using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// ResourceGridColumn 목록(v0.6 그리드 스키마)을 WinForms DataGridViewColumn으로 변환하는
/// 공통 팩토리(v0.19). 여러 리소스 그리드가 같은 기본값·형식 규칙을 공유하도록 이 클래스로 추출했습니다.
/// </summary>
public static class ResourceGridColumnFactory
{
    /// <summary>
    /// Width and minimum width for every extra-key column, since such keys have no entry in the
    /// field defaults table.
    /// </summary>
    private const int ExtraColumnWidth = 100;
    private const int ExtraColumnMinimumWidth = 60;

    /// <summary>스키마가 비었을 때 쓰는 기본 컬럼 구성(v0.6 기본 그리드 — 이름/부서/시작/종료/용량 순서).</summary>
    public static IReadOnlyList<ResourceGridColumn> DefaultColumns { get; } = new[]
    {
        new ResourceGridColumn { Field = ResourceGridField.Name },
        new ResourceGridColumn { Field = ResourceGridField.Department },
        new ResourceGridColumn { Field = ResourceGridField.StartDate },
        new ResourceGridColumn { Field = ResourceGridField.EndDate },
        new ResourceGridColumn { Field = ResourceGridField.Capacity }
    };

    /// <summary>
    /// 미리 정의된 Resource 필드 데이터 기본값(속성명, 헤더, 너비, 최소 너비, 형식, 정렬).
    /// </summary>
    private static readonly Dictionary<ResourceGridField, FieldDefaults> Defaults = new()
    {
        [ResourceGridField.Name] = new FieldDefaults("Name", "리소스명", 160, 120),
        [ResourceGridField.Code] = new FieldDefaults("Code", "자원코드", 100, 60),
        [ResourceGridField.Department] = new FieldDefaults("Department", "부서", 100, 60),
        [ResourceGridField.DivisionCode] = new FieldDefaults("DivisionCode", "부서코드", 100, 60),
        [ResourceGridField.DivisionName] = new FieldDefaults("DivisionName", "부서명", 100, 60),
        [ResourceGridField.Quantity] = new FieldDefaults("Quantity", "수량", 60, 40, Alignment: DataGridViewContentAlignment.MiddleRight),
        [ResourceGridField.DisplayOrder] = new FieldDefaults("DisplayOrder", "순번", 60, 40, Alignment: DataGridViewContentAlignment.MiddleRight),
        [ResourceGridField.Capacity] = new FieldDefaults("Capacity", "용량(일)", 70, 50, Format: "0.##", Alignment: DataGridViewContentAlignment.MiddleRight),
        [ResourceGridField.StartDate] = new FieldDefaults("StartDate", "시작일", 70, 50, Format: "MM-dd", Alignment: DataGridViewContentAlignment.MiddleRight),
        [ResourceGridField.EndDate] = new FieldDefaults("EndDate", "종료일", 70, 50, Format: "MM-dd", Alignment: DataGridViewContentAlignment.MiddleRight)
    };

    /// <summary>스키마 항목마다 컬럼을 만듭니다. ExtraKey가 있는 항목은 확장 항목 컬럼으로, Field가 없는 항목은 건너뜁니다.</summary>
    public static DataGridViewColumn[] Create(IReadOnlyList<ResourceGridColumn> columns)
    {
        // Create and ExtraKeysOf both go through Resolve, so they see the same columns in the same
        // order.
        var resolved = Resolve(columns);
        var result = new List<DataGridViewColumn>(resolved.Count);
        foreach (var spec in resolved)
        {
            var column = CreateColumn(spec);
            // A null column means the spec had neither an ExtraKey nor a Field and is dropped, so
            // the array can be shorter than the spec list.
            if (column != null)
            {
                result.Add(column);
            }
        }

        return result.ToArray();
    }

    /// <summary>Extra 항목의 Key를 스키마 순서대로 중복 없이 반환합니다.</summary>
    public static IReadOnlyList<string> ExtraKeysOf(IReadOnlyList<ResourceGridColumn> columns)
    {
        var keys = new List<string>();
        foreach (var spec in Resolve(columns))
        {
            // The comparison ignores case, so keys such as "Cost" and "cost" yield one entry,
            // spelled as its first occurrence.
            if (!string.IsNullOrWhiteSpace(spec.ExtraKey) &&
                !keys.Contains(spec.ExtraKey!, StringComparer.OrdinalIgnoreCase))
            {
                keys.Add(spec.ExtraKey!);
            }
        }

        return keys;
    }

    private static IReadOnlyList<ResourceGridColumn> Resolve(IReadOnlyList<ResourceGridColumn>? columns)
    {
        // An empty list counts the same as null, so a caller cannot get a grid with no columns.
        return columns is { Count: > 0 } ? columns : DefaultColumns;
    }

    private static DataGridViewColumn? CreateColumn(ResourceGridColumn spec)
    {
        // v0.16: ExtraKey가 있는 항목은 Field보다 우선해 확장 항목으로 만듭니다.
        if (!string.IsNullOrWhiteSpace(spec.ExtraKey))
        {
            // The key serves as both the bound property name and the header text; a non-blank spec
            // header still replaces it in Build.
            var extraDefaults = new FieldDefaults(spec.ExtraKey!, spec.ExtraKey!, ExtraColumnWidth, ExtraColumnMinimumWidth, Alignment: DataGridViewContentAlignment.MiddleRight);
            return Build(spec, extraDefaults, isNameColumn: false);
        }

        if (!spec.Field.HasValue)
        {
            return null;
        }

        var field = spec.Field.Value;
        // Only the Name field gets the left cell padding.
        return Build(spec, Defaults[field], field == ResourceGridField.Name);
    }

    private static DataGridViewColumn Build(ResourceGridColumn spec, FieldDefaults defaults, bool isNameColumn)
    {
        var width = spec.Width > 0 ? spec.Width : defaults.Width;
        // The minimum is capped at the final width. A Name spec with Width 50 and no minimum gives
        // min(120, 50) = 50, so the minimum never exceeds the width.
        var minWidth = Math.Min(spec.MinimumWidth > 0 ? spec.MinimumWidth : defaults.MinimumWidth, width);

        var style = new DataGridViewCellStyle { Alignment = defaults.Alignment };
        // Fields without a format, including extra-key columns, keep the default cell formatting.
        if (defaults.Format != null)
        {
            style.Format = defaults.Format;
        }

        // 리소스명 셀 왼쪽 여백 14px
        if (isNameColumn)
        {
            style.Padding = new Padding(14, 0, 0, 0);
        }

        // Every column is built as the auto-filter text box type with sorting and filtering on,
        // whatever its field.
        return new DataGridViewAutoFilterTextBoxColumn
        {
            DataPropertyName = defaults.PropertyName,
            HeaderText = string.IsNullOrWhiteSpace(spec.HeaderText) ? defaults.Header : spec.HeaderText!,
            Width = width,
            MinimumWidth = minWidth,
            AutomaticSortingEnabled = true,
            FilteringEnabled = true,
            DefaultCellStyle = style
        };
    }

    /// <summary>
    /// 미리 정의된 Resource 필드 항목의 데이터 기본값.
    /// </summary>
    private sealed record FieldDefaults(
        string PropertyName,
        string Header,
        int Width,
        int MinimumWidth,
        string? Format = null,
        DataGridViewContentAlignment Alignment = DataGridViewContentAlignment.MiddleLeft);
}
