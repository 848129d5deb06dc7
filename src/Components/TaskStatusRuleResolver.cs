/*
 * Picks the visual rules that apply to a status string. The status is split into case-insensitive
 * tokens, and usable rules whose Status equals any token are ordered by descending Priority, ties
 * keeping their input order. Rules repeating an earlier one's source type, source, placement and
 * tint are dropped, and at most maxCount remain; ResolveBestRule takes just the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyncGantt.Models;

namespace SyncGantt.Components;

internal static class TaskStatusRuleResolver
{
    private static readonly char[] TokenSeparators = [',', ';', '|', ' '];

    public static IReadOnlyList<TaskStatusVisualRule> ResolveRules(
        IEnumerable<TaskStatusVisualRule>? rules,
        string? status,
        int maxCount)
    {
        // A null rule set, blank status or non-positive maxCount yields an empty list, never null.
        if (rules is null || string.IsNullOrWhiteSpace(status) || maxCount <= 0)
        {
            return Array.Empty<TaskStatusVisualRule>();
        }

        var tokenSet = ParseStatusTokens(status);
        if (tokenSet.Count == 0)
        {
            return Array.Empty<TaskStatusVisualRule>();
        }

        var matched = new List<(TaskStatusVisualRule Rule, int Order)>();
        // Counts every input rule, matched or not, so ties are broken by position in the original
        // sequence.
        var sourceOrder = 0;
        foreach (var rule in rules)
        {
            if (rule is not null && rule.IsUsable && tokenSet.Contains(rule.Status))
            {
                matched.Add((rule, sourceOrder));
            }

            sourceOrder++;
        }

        if (matched.Count == 0)
        {
            return Array.Empty<TaskStatusVisualRule>();
        }

        var sorted = matched
            .OrderByDescending(x => x.Rule.Priority)
            .ThenBy(x => x.Order);

        var results = new List<TaskStatusVisualRule>(Math.Min(matched.Count, maxCount));
        // Dedup runs after sorting, so of two identical-looking rules the higher-priority, or
        // earlier, one survives.
        var seenKeys = new HashSet<DedupeKey>();
        foreach (var item in sorted)
        {
            var key = new DedupeKey(
                item.Rule.SourceType,
                item.Rule.Source,
                item.Rule.Placement,
                item.Rule.TintColorHex);
            if (!seenKeys.Add(key))
            {
                continue;
            }

            results.Add(item.Rule);
            if (results.Count >= maxCount)
            {
                break;
            }
        }

        return results;
    }

    public static TaskStatusVisualRule? ResolveBestRule(
        IEnumerable<TaskStatusVisualRule>? rules,
        string? status)
    {
        var resolved = ResolveRules(rules, status, 1);
        return resolved.Count > 0 ? resolved[0] : null;
    }

    private static HashSet<string> ParseStatusTokens(string status)
    {
        var tokens = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Example: "Blocked, urgent" gives the tokens Blocked and urgent, and a rule whose status
        // is "BLOCKED" still matches.
        var split = status.Split(TokenSeparators, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim()).Where(t => t.Length > 0);
        foreach (var token in split)
        {
            tokens.Add(token);
        }

        return tokens;
    }

    private readonly record struct DedupeKey(
        TaskStatusIconSourceType SourceType,
        string Source,
        TaskStatusIconPlacement? Placement,
        string? TintColorHex);
}
