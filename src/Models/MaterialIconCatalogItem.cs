/*
 * Holds one icon catalog entry read from JSON under snake_case property names. Each string setter
 * trims its input and turns null into an empty string, so readers never see null or surrounding
 * spaces. A blank or whitespace category falls back to "general".
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Serialization;

namespace SyncGantt.Models;

public sealed class MaterialIconCatalogItem
{
    private string _id = string.Empty;
    private string _labelKo = string.Empty;
    private string _labelEn = string.Empty;
    private string _category = "general";
    private string _file = string.Empty;

    [JsonPropertyName("id")]
    public string Id
    {
        get => _id;
        set => _id = value?.Trim() ?? string.Empty;
    }

    [JsonPropertyName("label_ko")]
    public string LabelKo
    {
        get => _labelKo;
        set => _labelKo = value?.Trim() ?? string.Empty;
    }

    [JsonPropertyName("label_en")]
    public string LabelEn
    {
        get => _labelEn;
        set => _labelEn = value?.Trim() ?? string.Empty;
    }

    [JsonPropertyName("category")]
    public string Category
    {
        get => _category;
        set => _category = string.IsNullOrWhiteSpace(value) ? "general" : value.Trim();
    }

    [JsonPropertyName("file")]
    public string File
    {
        get => _file;
        set => _file = value?.Trim() ?? string.Empty;
    }

    [JsonPropertyName("tags")]
    public List<string> Tags { get; set; } = new();

    /// <summary>
    /// Tries the Korean label, then the English label, then Id, and last the file name without
    /// folder or extension. With both labels and Id blank and File "icons/gear.svg", the label is
    /// "gear".
    /// </summary>
    public string GetDisplayLabel()
    {
        if (!string.IsNullOrWhiteSpace(LabelKo))
            return LabelKo;
        if (!string.IsNullOrWhiteSpace(LabelEn))
            return LabelEn;
        return string.IsNullOrWhiteSpace(Id) ? Path.GetFileNameWithoutExtension(File) : Id;
    }
}
