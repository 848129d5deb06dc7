using System.Reflection;
using System.Text.RegularExpressions;
using SyncGantt.Models;

namespace SyncGantt.Utils
{
    /// <summary>
    /// BindingList<T> 필터링을 위한 엔진
    /// </summary>
    internal static class BindingListFilterEngine
    {
        /// <summary>
        /// BindingList<T>을 필터링합니다
        /// </summary>
        /// <typeparam name="T">요소 타입</typeparam>
        /// <param name="items">원본 리스트</param>
        /// <param name="filterExpression">필터 식</param>
        /// <returns>필터링된 리스트</returns>
        internal static List<T> FilterItems<T>(List<T> items, string filterExpression)
        {
            // Matches are collected in input order; the input list is never modified, and every
            // return is a fresh list the caller may change freely.
            List<T> filteredItems = new List<T>();
            
            // An empty or blank filter keeps every item, returned as a copy rather than the same
            // instance.
            if (string.IsNullOrWhiteSpace(filterExpression))
            {
                return new List<T>(items); // 필터가 없으면 원본 리스트 반환
            }

            try
            {
                // Top-level split is on " OR " with surrounding spaces, case-sensitive, so "a or
                // b" stays one condition and a value containing " OR " is split too.
                string[] conditions = filterExpression.Split(new[] { " OR " }, StringSplitOptions.RemoveEmptyEntries);
                
                foreach (T item in items)
                {
                    bool includeItem = false;
                    
                    // An item is kept as soon as any OR branch is true; with no conditions left
                    // after the split, nothing matches.
                    foreach (string condition in conditions)
                    {
                        // Trimming matters because ParseCondition rejects an operator at index 0,
                        // and leading spaces would shift the field name.
                        if (EvaluateCondition(item, condition.Trim()))
                        {
                            includeItem = true;
                            break;
                        }
                    }
                    
                    if (includeItem)
                    {
                        filteredItems.Add(item);
                    }
                }
            }
            catch (Exception)
            {
                // 필터링 중 오류 발생 시 원본 리스트 반환
                return new List<T>(items);
            }

            return filteredItems;
        }

        /// <summary>
        /// 조건식을 평가합니다
        /// </summary>
        /// <typeparam name="T">요소 타입</typeparam>
        /// <param name="item">대상 항목</param>
        /// <param name="condition">조건식</param>
        /// <returns>조건 충족 여부</returns>
        private static bool EvaluateCondition<T>(T item, string condition)
        {
            // AND나 OR로 분할이 필요한 경우를 확인
            string[] parts = condition.Split(new[] { " AND ", " OR " }, StringSplitOptions.None);
            
            bool result = true;
            // Reached only with text that has no " OR " after the outer split, so in practice this
            // is an AND chain of single conditions.
            if (condition.Contains(" OR "))
            {
                // OR 조건일 때는 하나라도 참이면 전체 결과가 참
                result = false;
                foreach (string part in parts)
                {
                    result = result || EvaluateSingleCondition(item, part.Trim());
                    if (result) break; // 결과가 참이 되면 더 이상 평가할 필요 없음
                }
            }
            else
            {
                // AND 조건일 때는 모든 조건이 참이어야 함
                foreach (string part in parts)
                {
                    // "a AND b" needs every part true, e.g. "Progress >= 50 AND Name LIKE 'X%'"
                    // drops an item with Progress 40 without evaluating the LIKE.
                    result = result && EvaluateSingleCondition(item, part.Trim());
                    if (!result) break; // 결과가 거짓이 되면 더 이상 평가할 필요 없음
                }
            }
            
            return result;
        }

        /// <summary>
        /// 단일 조건식을 평가합니다
        /// </summary>
        /// <typeparam name="T">요소 타입</typeparam>
        /// <param name="item">대상 항목</param>
        /// <param name="condition">조건식</param>
        /// <returns>조건 충족 여부</returns>
        private static bool EvaluateSingleCondition<T>(T item, string condition)
        {
            // Any failure while reading or comparing counts as "no match" for this part only, so
            // one bad condition does not abort the whole filter.
            try
            {
                // "(LEN(ISNULL([Col],''))=0)" tests for a blank cell and "...>0" for a filled one, as
                // FilterExpressionBuilder writes them for IsEmpty, IsNotEmpty and the blank list item.
                var blank = Regex.Match(condition, @"^\(LEN\(ISNULL\(\[(.+)\],''\)\)([=>])0\)$");
                if (blank.Success)
                {
                    object? value = typeof(T).GetProperty(blank.Groups[1].Value)?.GetValue(item)
                        ?? ((item as IExtraValues)?.Extras.TryGetValue(blank.Groups[1].Value, out string? extra) == true ? extra : null);
                    return string.IsNullOrEmpty(Convert.ToString(value)) == (blank.Groups[2].Value == "=");
                }

                // 조건식 유형 확인 (<=, >=, <>, =, >, <, LIKE 등)
                var (fieldName, operatorStr, valueStr) = ParseCondition(condition);

                // 필드 값 가져오기 — Task 등 구체 속성을 먼저, 스키마 기타 열은 Extras에서
                PropertyInfo? property = typeof(T).GetProperty(fieldName);
                // Declared properties win over Extras: an Extras key that shares a property name
                // is never consulted.
                if (property == null)
                {
                    // Extras values are always compared as text; a missing key behaves as an empty
                    // string, so "Col = ''" matches items without that key.
                    if (item is IExtraValues extraValues)
                    {
                        extraValues.Extras.TryGetValue(fieldName, out string? extraText);
                        return CompareString(extraText ?? string.Empty, operatorStr, valueStr);
                    }
                    return false; // 필드가 없으면 조건 불충족
                }

                var actualValue = property.GetValue(item);
                // A null property value matches only "= NULL" or "= ''"; every other operator,
                // including <>, is false.
                if (actualValue == null || actualValue == DBNull.Value)
                {
                    return operatorStr == "=" && (valueStr == "NULL" || string.IsNullOrEmpty(valueStr));
                }

                var propertyType = property.PropertyType;
                var nullableType = Nullable.GetUnderlyingType(propertyType);
                // Nullable<T> is unwrapped so int? and DateTime? get numeric and date comparison
                // instead of string comparison.
                if (nullableType != null)
                {
                    propertyType = nullableType;
                }

                if (IsNumericType(propertyType))
                {
                    return CompareNumeric(actualValue, operatorStr, valueStr);
                }
                else if (propertyType == typeof(DateTime))
                {
                    return CompareDateTime(actualValue, operatorStr, valueStr);
                }
                else
                {
                    return CompareString(actualValue?.ToString(), operatorStr, valueStr);
                }
            }
            catch (Exception)
            {
                // 조건식 평가 중 오류 발생 시 조건 불충족
                return false;
            }
        }

        /// <summary>
        /// 조건식 파싱
        /// </summary>
        /// <param name="condition">조건식</param>
        /// <returns>필드명, 연산자, 값</returns>
        private static (string fieldName, string operatorStr, string valueStr) ParseCondition(string condition)
        {
            // 연산자 우선순위에 따라 검사 (>=, <=, <>, = 순으로 검사)
            string[] operators = new[] { ">=", "<=", "<>", "!=", "=", ">", "<", " NOT LIKE ", " LIKE " };
            
            // Order is significant: two-character operators are tried before "=", ">" and "<", so
            // "a >= 5" is not read as field "a >" with value "= 5". The first operator found
            // anywhere wins, so "Name = x>y" still parses on "=" only if no earlier-listed
            // operator appears.
            foreach (string op in operators)
            {
                int operatorIndex = condition.IndexOf(op, StringComparison.OrdinalIgnoreCase);
                // Greater than 0, not >= 0: an operator at the very start leaves no field name and
                // is skipped.
                if (operatorIndex > 0)
                {
                    string fieldName = condition.Substring(0, operatorIndex).Trim();
                    string valueStr = condition.Substring(operatorIndex + op.Length).Trim();
                    
                    // 따옴표 제거
                    fieldName = fieldName.Trim('[', ']');
                    // Outer quotes are removed, and a doubled quote inside the literal is one quote.
                    valueStr = valueStr.Trim('\'', '\"').Replace("''", "'");
                    
                    return (fieldName, op.Trim(), valueStr);
                }
            }
            
            // Caught in EvaluateSingleCondition, so unparseable text makes that condition false.
            throw new ArgumentException("유효하지 않은 조건식: " + condition);
        }

        /// <summary>
        /// 숫자 타입 확인
        /// </summary>
        /// <param name="type">타입</param>
        /// <returns>숫자 타입 여부</returns>
        private static bool IsNumericType(Type type)
        {
            return type == typeof(int) || 
                   type == typeof(long) || 
                   type == typeof(decimal) || 
                   type == typeof(double) || 
                   type == typeof(float) || 
                   type == typeof(short) || 
                   type == typeof(byte);
        }

        /// <summary>
        /// 숫자 값 비교
        /// </summary>
        /// <param name="actualValue">대상 값</param>
        /// <param name="operatorStr">연산자</param>
        /// <param name="valueStr">비교 값</param>
        /// <returns>비교 결과</returns>
        private static bool CompareNumeric(object actualValue, string operatorStr, string valueStr)
        {
            // LIKE 연산의 경우 문자열로 처리
            if (operatorStr.Equals("LIKE", StringComparison.OrdinalIgnoreCase) || 
                operatorStr.Equals("NOT LIKE", StringComparison.OrdinalIgnoreCase))
            {
                // Invariant culture keeps the decimal point as "." so "1.5%" patterns behave the
                // same on any locale.
                return CompareString(Convert.ToString(actualValue, System.Globalization.CultureInfo.InvariantCulture), operatorStr, valueStr);
            }

            try
            {
                // Everything is widened to decimal so int, double and byte compare uniformly; a
                // double outside decimal range throws and yields false.
                decimal actualDecimal = Convert.ToDecimal(actualValue);
                // The filter value must use "." as decimal separator regardless of the user's
                // culture; "1,5" fails and the comparison is false.
                decimal valueDecimal = decimal.Parse(valueStr, System.Globalization.CultureInfo.InvariantCulture);

                return operatorStr switch
                {
                    "=" => actualDecimal == valueDecimal,
                    "<>" or "!=" => actualDecimal != valueDecimal,
                    ">" => actualDecimal > valueDecimal,
                    "<" => actualDecimal < valueDecimal,
                    ">=" => actualDecimal >= valueDecimal,
                    "<=" => actualDecimal <= valueDecimal,
                    _ => false
                };
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 날짜 값 비교
        /// </summary>
        /// <param name="actualValue">대상 값</param>
        /// <param name="operatorStr">연산자</param>
        /// <param name="valueStr">비교 값</param>
        /// <returns>비교 결과</returns>
        private static bool CompareDateTime(object actualValue, string operatorStr, string valueStr)
        {
            // LIKE 연산의 경우 문자열로 처리
            if (operatorStr.Equals("LIKE", StringComparison.OrdinalIgnoreCase) || 
                operatorStr.Equals("NOT LIKE", StringComparison.OrdinalIgnoreCase))
            {
                string dateString = actualValue is DateTime dt ? 
                    dt.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) : 
                    Convert.ToString(actualValue, System.Globalization.CultureInfo.InvariantCulture)!;
                return CompareString(dateString, operatorStr, valueStr);
            }

            try
            {
                DateTime actualDate = (DateTime)actualValue;
                // Parsed with the current culture, unlike the numeric path; an unparseable date
                // makes the comparison false.
                if (!DateTime.TryParse(valueStr, out DateTime valueDate))
                {
                    return false;
                }

                // "=" and "<>" compare calendar dates only, so 2024-05-01 09:00 equals
                // "2024-05-01"; ordering operators compare full timestamps, so "> 2024-05-01"
                // includes later times that same day.
                return operatorStr switch
                {
                    "=" => actualDate.Date == valueDate.Date,
                    "<>" or "!=" => actualDate.Date != valueDate.Date,
                    ">" => actualDate > valueDate,
                    "<" => actualDate < valueDate,
                    ">=" => actualDate >= valueDate,
                    "<=" => actualDate <= valueDate,
                    _ => false
                };
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>A LIKE pattern's bracketed literals ("[_]", "[%]", "[*]", "[[]") as plain characters.</summary>
        private static string UnescapeLike(string pattern) => Regex.Replace(pattern, @"\[(.)\]", "$1");

        /// <summary>
        /// 문자열 값 비교
        /// </summary>
        /// <param name="actualValue">대상 값</param>
        /// <param name="operatorStr">연산자</param>
        /// <param name="valueStr">비교 값</param>
        /// <returns>비교 결과</returns>
        private static bool CompareString(string? actualValue, string operatorStr, string valueStr)
        {
            // Null is treated as empty, matching the Extras fallback.
            if (actualValue == null) actualValue = string.Empty;

            if (operatorStr.Equals("LIKE", StringComparison.OrdinalIgnoreCase))
            {
                // 와일드카드 패턴 처리 (SQL의 LIKE와 유사)
                if (valueStr.StartsWith('%') && valueStr.EndsWith('%'))
                {
                    string pattern = UnescapeLike(valueStr.Trim('%'));
                    return actualValue.Contains(pattern, StringComparison.OrdinalIgnoreCase);
                }
                else if (valueStr.EndsWith('%'))
                {
                    string pattern = UnescapeLike(valueStr.TrimEnd('%'));
                    return actualValue.StartsWith(pattern, StringComparison.OrdinalIgnoreCase);
                }
                else if (valueStr.StartsWith('%'))
                {
                    string pattern = UnescapeLike(valueStr.TrimStart('%'));
                    return actualValue.EndsWith(pattern, StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    // 정확한 일치 비교
                    return actualValue.Equals(UnescapeLike(valueStr), StringComparison.OrdinalIgnoreCase);
                }
            }
            else if (operatorStr.Equals("NOT LIKE", StringComparison.OrdinalIgnoreCase))
            {
                // NOT LIKE는 LIKE의 반대
                return !CompareString(actualValue, "LIKE", valueStr);
            }

            // Ordering is ordinal, case-insensitive, so "10" < "9" for text values.
            return operatorStr switch
            {
                "=" => actualValue.Equals(valueStr, StringComparison.OrdinalIgnoreCase),
                "<>" or "!=" => !actualValue.Equals(valueStr, StringComparison.OrdinalIgnoreCase),
                ">" => string.Compare(actualValue, valueStr, StringComparison.OrdinalIgnoreCase) > 0,
                "<" => string.Compare(actualValue, valueStr, StringComparison.OrdinalIgnoreCase) < 0,
                ">=" => string.Compare(actualValue, valueStr, StringComparison.OrdinalIgnoreCase) >= 0,
                "<=" => string.Compare(actualValue, valueStr, StringComparison.OrdinalIgnoreCase) <= 0,
                _ => false
            };
        }
    }
}
