/*
 * Decides whether one cell value satisfies a ColorRule by dispatching on its ComparisonOperator to
 * a private comparison. Ordering and range checks compare natively only when the cell is boxed as
 * exactly double, int or DateTime and the rule text parses to that same type. Every other case
 * falls back to an ordinal, case-insensitive comparison of the ToString text. Equals, Contains,
 * StartsWith and EndsWith always work on text. Any exception raised during evaluation becomes a
 * non-match.
 */
using System;
using System.Windows.Forms;

namespace SyncGantt.Services.CellColoringSystem
{
    /// <summary>
    /// ColorRuleの条件評価静的ヘルパークラス
    /// ColorRuleクラス定義から条件評価ロジックを明確に分離し、
    /// 保守性と可読性を向上させる
    /// </summary>
    internal static class ColorRuleConditionEvaluator
    {
        /// <summary>
        /// セル値がルールに一致するか評価
        /// </summary>
        internal static bool Matches(ColorRule rule, object? value)
        {
            // A null cell can match only Equals; NotEquals with a null cell returns false here
            // rather than the negation of EvaluateEquals.
            if (value == null && rule.Operator != ComparisonOperator.Equals)
                return false;

            try
            {
                // Between receives no inclusive argument, so its default of true applies and both
                // bounds count as inside the range.
                return rule.Operator switch
                {
                    ComparisonOperator.Equals => EvaluateEquals(value, rule.Value),
                    ComparisonOperator.NotEquals => !EvaluateEquals(value, rule.Value),
                    ComparisonOperator.GreaterThan => EvaluateGreaterThan(value, rule.Value),
                    ComparisonOperator.LessThan => EvaluateLessThan(value, rule.Value),
                    ComparisonOperator.GreaterThanOrEqual => EvaluateGreaterThanOrEqual(value, rule.Value),
                    ComparisonOperator.LessThanOrEqual => EvaluateLessThanOrEqual(value, rule.Value),
                    ComparisonOperator.Contains => EvaluateContains(value, rule.Value),
                    ComparisonOperator.StartsWith => EvaluateStartsWith(value, rule.Value),
                    ComparisonOperator.EndsWith => EvaluateEndsWith(value, rule.Value),
                    ComparisonOperator.Between => EvaluateBetween(value, rule.Value, rule.ValueTo),
                    _ => false
                };
            }
            catch
            {
                // Exceptions become a non-match, for example the ArgumentNullException that
                // Contains, StartsWith or EndsWith throw when rule.Value is null.
                return false;
            }
        }

        /// <summary>
        /// 値が範囲内にあるかを評価（BETWEEN演算子用）
        /// 数値、日付、文字列の比較をサポートし、境界値の包含/除外を制御
        /// </summary>
        private static bool EvaluateBetween(object? cellValue, string from, string to, bool inclusive = true)
        {
            // An empty or blank upper bound never matches, whatever the lower bound is, so a
            // Between rule with only Value filled in is never satisfied.
            if (string.IsNullOrWhiteSpace(to))
                return false;
                
            // 数値比較
            if (cellValue is double doubleValue)
            {
                // If either bound fails to parse as double, control falls through to the string
                // comparison at the end instead of returning false.
                if (double.TryParse(from, out var minValue) && double.TryParse(to, out var maxValue))
                {
                    // Reversed bounds are accepted: from "10" and to "5" become the range 5 to 10,
                    // so a cell of 7.0 matches.
                    if (minValue > maxValue)
                    {
                        // 変数スワップで最小値・最大値を正しく設定
                        var temp = maxValue;
                        maxValue = minValue;
                        minValue = temp;
                    }
                    
                    // 境界値の包含/除外を制御
                    return inclusive ? (doubleValue >= minValue && doubleValue <= maxValue)
                                    : (doubleValue > minValue && doubleValue < maxValue);
                }
            }
            
            // 整数比較
            if (cellValue is int intValue)
            {
                // An int cell needs both bounds to parse as int; a bound such as "1.5" does not,
                // so that rule is compared as text.
                if (int.TryParse(from, out var minValue) && int.TryParse(to, out var maxValue))
                {
                    if (minValue > maxValue)
                    {
                        // 変数スワップで最小値・最大値を正しく設定
                        var temp = maxValue;
                        maxValue = minValue;
                        minValue = temp;
                    }
                    
                    // 境界値の包含/除外を制御
                    return inclusive ? (intValue >= minValue && intValue <= maxValue)
                                   : (intValue > minValue && intValue < maxValue);
                }
            }
            
            // 日付比較
            if (cellValue is DateTime dateValue)
            {
                // Bounds are parsed under the current culture and the comparison includes the time
                // of day, so a cell at 14:00 on the upper-bound date lies outside an upper bound
                // written as a bare date, which parses to midnight.
                if (DateTime.TryParse(from, out var minDate) && DateTime.TryParse(to, out var maxDate))
                {
                    if (minDate > maxDate)
                    {
                        // 変数スワップで最小値・最大値を正しく設定
                        var temp = maxDate;
                        maxDate = minDate;
                        minDate = temp;
                    }
                    
                    // 境界値の包含/除外を制御
                    return inclusive ? (dateValue >= minDate && dateValue <= maxDate)
                                    : (dateValue > minDate && dateValue < maxDate);
                }
            }
            
            // 文字列比較（フォールバック）
            string cellValueStr = cellValue?.ToString() ?? "";
            // A null bound is treated as empty text, which sorts before every other string.
            string fromStr = from ?? "";
            string toStr = to ?? "";
            
            // 文字列比較でも from > to の場合は入れ替える
            if (string.Compare(fromStr, toStr, StringComparison.OrdinalIgnoreCase) > 0)
            {
                // 変数スワップで最小値・最大値を正しく設定
                (fromStr, toStr) = (toStr, fromStr);
            }
            
            // Ordinal text order compares character codes, so numbers held as strings are not
            // compared by value: with bounds "1" and "5", the cell "10" is inside, because "10"
            // sorts after "1" and before "5".
            int compareFrom = string.Compare(cellValueStr, fromStr, StringComparison.OrdinalIgnoreCase);
            int compareTo = string.Compare(cellValueStr, toStr, StringComparison.OrdinalIgnoreCase);
            
            // 境界値の包含/除外を文字列比較でも反映
            return inclusive ? (compareFrom >= 0 && compareTo <= 0)
                            : (compareFrom > 0 && compareTo < 0);
        }

        /// <summary>
        /// 値がルール値と等価かどうかを評価
        /// 文字列の場合大文字小文字を無視
        /// </summary>
        private static bool EvaluateEquals(object? cellValue, string ruleValue)
        {
            // A null cell equals only a null or empty rule value.
            if (cellValue == null)
                return string.IsNullOrEmpty(ruleValue);
            
            // The cell is compared through its ToString text, so a double 2.0 becomes "2" and does
            // not equal a rule value of "2.0".
            return (cellValue.ToString() ?? "").Equals(ruleValue, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 値がルール値より大きいかを評価
        /// 数値比較を優先し、失敗時は文字列比較
        /// </summary>
        private static bool EvaluateGreaterThan(object? cellValue, string ruleValue)
        {
            // All four ordering operators share CompareNumeric and use only the sign of its
            // result.
            return CompareNumeric(cellValue, ruleValue) > 0;
        }

        /// <summary>
        /// 値がルール値より小さいかを評価
        /// </summary>
        private static bool EvaluateLessThan(object? cellValue, string ruleValue)
        {
            return CompareNumeric(cellValue, ruleValue) < 0;
        }

        /// <summary>
        /// 値がルール値以上かどうかを評価
        /// </summary>
        private static bool EvaluateGreaterThanOrEqual(object? cellValue, string ruleValue)
        {
            return CompareNumeric(cellValue, ruleValue) >= 0;
        }

        /// <summary>
        /// 値がルール値以下かどうかを評価
        /// </summary>
        private static bool EvaluateLessThanOrEqual(object? cellValue, string ruleValue)
        {
            return CompareNumeric(cellValue, ruleValue) <= 0;
        }

        /// <summary>
        /// 値がルール値を含むかどうかを評価
        /// 常に文字列比較を使用
        /// </summary>
        private static bool EvaluateContains(object? cellValue, string ruleValue)
        {
            string cellValueStr = cellValue?.ToString() ?? "";
            // An empty rule value is contained in every string, so it matches every cell,
            // including a null cell, whose text is empty.
            return cellValueStr.Contains(ruleValue, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 値がルール値で始まるかどうかを評価
        /// 文字列比較
        /// </summary>
        private static bool EvaluateStartsWith(object? cellValue, string ruleValue)
        {
            string cellValueStr = cellValue?.ToString() ?? "";
            // As with Contains, an empty rule value matches every cell.
            return cellValueStr.StartsWith(ruleValue, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 値がルール値で終わるかどうかを評価
        /// 文字列比較
        /// </summary>
        private static bool EvaluateEndsWith(object? cellValue, string ruleValue)
        {
            string cellValueStr = cellValue?.ToString() ?? "";
            return cellValueStr.EndsWith(ruleValue, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 型に応じた数値・日付比較
        /// 比較できない場合はToStringによる文字列比較にフォールバック
        /// </summary>
        private static int CompareNumeric(object? cellValue, string ruleValue)
        {
            // Only these exact boxed types are compared natively; a float, decimal or long cell,
            // or a number held as a string, goes to the text fallback.
            if (cellValue is double doubleValue)
            {
                // double.TryParse here uses the current culture, so the decimal separator in the
                // rule text has to follow that culture.
                if (double.TryParse(ruleValue, out var ruleDouble))
                {
                    return doubleValue.CompareTo(ruleDouble);
                }
            }
            
            if (cellValue is int intValue)
            {
                if (int.TryParse(ruleValue, out var ruleInt))
                {
                    // An int cell 9 against the rule text "10" gives a negative result, so
                    // LessThan matches.
                    return intValue.CompareTo(ruleInt);
                }
            }
            
            if (cellValue is DateTime dateValue)
            {
                if (DateTime.TryParse(ruleValue, out var ruleDate))
                {
                    return dateValue.CompareTo(ruleDate);
                }
            }
            
            // 文字列比較 フォールバック
            string cellValueStr = cellValue?.ToString() ?? "";
            // In the text fallback, the string cell "9" against "10" compares greater, because '9'
            // sorts after '1'.
            return string.Compare(cellValueStr, ruleValue, StringComparison.OrdinalIgnoreCase);
        }
    }
}
