using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using SkiaSharp;
using Svg;

namespace SyncGantt.Models
{
    /// <summary>
    /// Runtime icon instruction propagated from the evaluation layer to the rendering layer.
    /// </summary>
    public sealed class TaskIconInfo
    {
        /// <summary>
        /// Both backing fields start empty and their setters never store null, so the getters never
        /// return null.
        /// </summary>
        private string _source = string.Empty;
        private string _tintColorHex = string.Empty;

        /// <summary>
        /// Full source-link contract for this icon.
        /// </summary>
        public TaskStatusIconSourceType SourceType { get; set; }

        /// <summary>
        /// Icon resource source: either a registered SVG resource name for embedded icons
        /// or a file path for custom source-link icons.
        /// </summary>
        public string Source
        {
            get => _source;
            // Surrounding whitespace is trimmed and null becomes empty, so IsUsable only sees real
            // content.
            set => _source = value?.Trim() ?? string.Empty;
        }

        /// <summary>
        /// Optional placement override propagated from the matched status rule.
        /// When null, the renderer uses the theme default for the icon type.
        /// </summary>
        public TaskStatusIconPlacement? Placement { get; set; }
        /// <summary>
        /// Accepts '#' followed by 6 or 8 hex digits and adds a missing '#'. Anything else, such as
        /// "#fff" or a color name, is stored as empty instead of throwing. For example, " ff8800 "
        /// becomes "#ff8800". Letter case is kept.
        /// </summary>
        public string TintColorHex
        {
            get => _tintColorHex;
            set
            {
                string normalized = value?.Trim() ?? string.Empty;
                if (normalized.Length == 0 || HexColorPattern.IsMatch(normalized))
                {
                    _tintColorHex = normalized;
                    return;
                }

                if (normalized.Length > 0 && !normalized.StartsWith('#') && HexColorPattern.IsMatch("#" + normalized))
                {
                    _tintColorHex = "#" + normalized;
                    return;
                }

                _tintColorHex = string.Empty;
            }
        }

        /// <summary>
        /// Rule priority used when multiple visual rules match simultaneously.
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// Whether the icon has enough information to participate in rendering.
        /// </summary>
        public bool IsUsable => !string.IsNullOrWhiteSpace(Source);

        /// <summary>
        /// Anchored at both ends. Because the setter trims first, the $ anchor's allowance for a
        /// trailing newline never comes into play.
        /// </summary>
        private static readonly Regex HexColorPattern = new Regex(
            "^#([0-9A-Fa-f]{6}|[0-9A-Fa-f]{8})$",
            RegexOptions.Compiled);

        /// <summary>
        /// Goes through the property setters, so the rule's Source is trimmed and an invalid tint
        /// becomes empty. A null rule throws.
        /// </summary>
        internal static TaskIconInfo FromRule(TaskStatusVisualRule rule) =>
            new TaskIconInfo
            {
                SourceType = rule.SourceType,
                Source = rule.Source,
                Placement = rule.Placement,
                TintColorHex = rule.TintColorHex,
                Priority = rule.Priority
            };
    }
}
