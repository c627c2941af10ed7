/*
 * Extension helpers that turn raw text cells, mostly from TSVData rows, into typed values, and
 * that reshape row sequences into groups. Every parser swallows bad input and returns a fallback
 * (0, null, FInt.ZeroF, the first enum value, an empty array) instead of throwing, so a malformed
 * cell yields a default rather than stopping a load. The row helpers either group rows by key
 * across the whole sequence or cut the sequence into consecutive blocks, where a row with an empty
 * key continues the current block. The two float formats and the operator table are built once in
 * static state and shared by every call. It also holds an array-growth helper and a Unity helper
 * that removes all children of a Transform.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MIVEFEN.GoogleDriveAccess;

using UnityEngine;

namespace Data.Utils
{
    public static class DataLoaderUtils
    {
        /// <summary>
        /// Decimal-comma variant of the invariant format, tried first by IsFloat and ToFloat; both
        /// format fields are set by the static constructor before any method can run.
        /// </summary>
        private static NumberFormatInfo floatFormatInfo;
        private static NumberFormatInfo altFloatFormatInfo;

        /// <summary>
        /// Maps operator text to BoolOpType, for exact lookup in ToBoolOp and prefix search in
        /// GetBoolOpStringFrom; the two-character entries come before "&gt;" and "&lt;" so a prefix
        /// search on "&gt;=5" can match "&gt;=" rather than "&gt;".
        /// </summary>
        private static readonly Dictionary<string, BoolOpType> boolOpMap = new Dictionary<string, BoolOpType>()
        {
            { "==", BoolOpType.Equal },
            { "!=", BoolOpType.NotEqual },
            { ">=", BoolOpType.GreaterEqual },
            { "<=", BoolOpType.LesserEqual },
            { ">", BoolOpType.Greater },
            { "<", BoolOpType.Lesser }
        };

        static DataLoaderUtils()
        {
            // Clones are needed because InvariantInfo is read-only, and setting
            // NumberDecimalSeparator on it directly would throw.
            floatFormatInfo = (NumberFormatInfo) NumberFormatInfo.InvariantInfo.Clone();
            floatFormatInfo.NumberDecimalSeparator = ",";
            altFloatFormatInfo = (NumberFormatInfo) NumberFormatInfo.InvariantInfo.Clone();
            altFloatFormatInfo.NumberDecimalSeparator = ".";
        }

        public static bool ToBool(this string rawString)
        {
            // Only the exact text "1" is true; "true", "0", empty and null are all false.
            return rawString == "1";
        }

        public static int ToInt(this string rawString)
        {
            // Any text int.TryParse rejects, including null, empty and values beyond int range,
            // gives 0, so a real "0" and a bad cell look the same; ToNullInt keeps them apart.
            return int.TryParse(rawString, out int val) ? val : 0;
        }

        public static int ToInt(this string rawString, int defaultVal)
        {
            return int.TryParse(rawString, out int val) ? val : defaultVal;
        }

        public static int? ToNullInt(this string rawString)
        {
            return int.TryParse(rawString, out int val) ? val : (int?) null;
        }

        /// <summary>
        /// Reads "min;max": "3;7" gives 3 and 7, "5" sets only min, parts after the second are
        /// ignored, and an unparsable part becomes 0. Null or empty text returns the range exactly
        /// as new IntRange() builds it.
        /// </summary>
        public static IntRange ToIntRange(this string rawString, char separator = ';')
        {
            IntRange range = new IntRange();
            if (rawString.IsNullOrEmpty() == false)
            {
                var parts = rawString.Split(separator);
                if (parts.Length > 0) range.min = ToInt(parts[0]);
                if (parts.Length > 1) range.max = ToInt(parts[1]);
            }
            return range;
        }

        /// <summary>
        /// Treats each character as one digit, so "1a3" gives [1, 0, 3] and the result length
        /// always equals the string length.
        /// </summary>
        public static int[] ToIntArray(this string rawString)
        {
            if (rawString.IsNullOrEmpty()) return new int[] { };
            int[] result = new int[rawString.Length];
            for (int i = 0; i < rawString.Length; i++)
            {
                result[i] = CharToDigit(rawString[i]);
            }
            return result;
        }

        /// <summary>
        /// Splits on separator and parses each part with ToInt, so "4,,x" with ',' gives [4, 0, 0];
        /// null or empty input gives an empty array rather than [0].
        /// </summary>
        public static int[] ToIntArray(this string rawString, char separator)
        {
            if (rawString.IsNullOrEmpty()) return new int[] { };
            var parts = rawString.Split(separator);
            int[] result = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                result[i] = ToInt(parts[i]);
            }
            return result;
        }

        public static FInt ToFInt(this string rawString)
        {
            // Falls back to FInt.ZeroF when FInt.TryParse rejects the text.
            return FInt.TryParse(rawString, out FInt val) ? val : FInt.ZeroF;
        }

        private static int CharToDigit(char chr)
        {
            // Any character outside '0' to '9' maps to 0.
            return chr > '9' || chr < '0' ? 0 : chr - '0';
        }

        public static int GetInt(this TSVData.Row row, string key)
        {
            // A missing key and a present but non-numeric value both give 0.
            return row.TryGetValue(key, out string val) ? val.ToInt() : 0;
        }
        
        public static bool IsFloat(this string rawString)
        {
            // Uses the same two formats in the same order as ToFloat, so it is true exactly when
            // ToFloat's result comes from a parse rather than its 0f fallback.
            return float.TryParse(rawString, NumberStyles.Any, floatFormatInfo, out float val) ||
                   float.TryParse(rawString, NumberStyles.Any, altFloatFormatInfo, out val);
        }

        public static float ToFloat(this string rawString)
        {
            // Tries the decimal-comma format first and the dot format second; NumberStyles.Any
            // also allows signs, spaces, exponents and currency symbols. Text neither format
            // accepts returns 0f.
            return float.TryParse(rawString, NumberStyles.Any, floatFormatInfo, out float val) ? val :
                   float.TryParse(rawString, NumberStyles.Any, altFloatFormatInfo, out val) ? val : 0f;
        }

        public static bool IsNullOrEmpty(this string rawString)
        {
            return string.IsNullOrEmpty(rawString);
        }

        public static bool IsEmptyOrEqual(this string rawString, string equalTo)
        {
            // Null or empty counts as a match, so IsEmptyOrEqual(null, "x") is true.
            return string.IsNullOrEmpty(rawString) || rawString == equalTo;
        }

        public static T ToEnum<T>(this string rawString)
        {
            try
            {
                // This Enum.Parse overload is case-sensitive and also accepts numeric text, so "2"
                // yields the value 2 even when no member has it.
                return (T) Enum.Parse(typeof(T), rawString);
            }
            catch (Exception)
            {
                // Null, empty and unknown names all reach this branch through the caught
                // exception; GetValues orders members by underlying value (as unsigned), so the
                // fallback is not necessarily the first member declared.
                return (T) Enum.GetValues(typeof(T)).GetValue(0); // if the Enum can't be parsed, it will return the first value in enum.
            }
        }

        /// <summary>
        /// Parses text such as "a=1;b=2;c" (groupSeparator ';', valueSeparator '=') into {a: 1, b:
        /// 2}. Groups with no value separator or more than one, like "d=1=2", are dropped, and a
        /// repeated key keeps its last value.
        /// </summary>
        public static Dictionary<string, string> SplitField(string text, char groupSeparator, char valueSeparator)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            var groups = text.Split(groupSeparator);
            foreach (var group in groups)
            {
                if (group.Contains(valueSeparator) == false) continue;
                var keyAndValue = group.Split(valueSeparator);
                if (keyAndValue.Length != 2) continue;
                dict[keyAndValue[0]] = keyAndValue[1];
            }
            return dict;
        }

        public static void DestroyAllChildren(this Transform transform)
        {
            // Walks from the last child down so that DestroyImmediate, which detaches a child at
            // once, does not shift the indices still to visit; Destroy is deferred to the end of
            // the frame and may not be called in edit mode, hence the split.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                if (Application.isPlaying)
                    GameObject.Destroy(transform.GetChild(i).gameObject);
                else
                    GameObject.DestroyImmediate(transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Groups every row by its key wherever it appears, unlike the WithEmpty variants, which
        /// join only consecutive rows; rows keep their input order inside each list.
        /// </summary>
        public static Dictionary<T, List<TSVData.Row>> GetGroupedRows<T>(this IEnumerable<TSVData.Row> rows, Func<TSVData.Row, T> keySelector)
        {
            Dictionary<T, List<TSVData.Row>> result = new Dictionary<T, List<TSVData.Row>>();

            foreach (var row in rows)
            {
                T key = keySelector(row);
                if (result.TryGetValue(key, out List<TSVData.Row> list) == false)
                {
                    list = new List<TSVData.Row>();
                    result.Add(key, list);
                }
                list.Add(row);
            }
            return result;
        }
        /// <summary>
        /// Cuts rows into consecutive blocks: a row with a new non-empty key starts a block, while
        /// an empty key joins the current one. Keys A, "", B, "" give {A: [r1, r2], B: [r3, r4]}.
        /// Leading empty-key rows are stored under "", and if a key returns after another (A, B, A)
        /// the later block replaces the earlier one in the result.
        /// </summary>
        public static Dictionary<string, List<TSVData.Row>> GetGroupedRowsWithEmpty(this IEnumerable<TSVData.Row> rows, Func<TSVData.Row, string> keySelector)
        {
            Dictionary<string, List<TSVData.Row>> result = new Dictionary<string, List<TSVData.Row>>();
            List<TSVData.Row> currentList = new List<TSVData.Row>();
            string key = string.Empty;
            foreach (var row in rows)
            {
                string rowKey = keySelector(row);
                // The rowKey != key test keeps consecutive rows that share a key in one block.
                if (currentList.Count > 0 && rowKey != key && rowKey.IsNullOrEmpty() == false)
                {
                    result[key] = currentList;
                    currentList = new List<TSVData.Row>();
                }
                // A block's key comes from its first row only.
                if (currentList.Count == 0)
                    key = rowKey;
                currentList.Add(row);
            }
            // Stores the last open block, which the loop itself never closes.
            if (currentList.Count > 0)
            {
                result[key] = currentList;
            }
            return result;
        }
        /// <summary>
        /// Same blocking rule as GetGroupedRowsWithEmpty, but blocks are appended to a list in
        /// order, so a returning key (A, B, A) yields three blocks and none is replaced.
        /// </summary>
        public static List<List<TSVData.Row>> GetSplitRowsWithEmpty(this IEnumerable<TSVData.Row> rows, Func<TSVData.Row, string> keySelector)
        {
            List<List<TSVData.Row>> result = new List<List<TSVData.Row>>();
            List<TSVData.Row> currentList = new List<TSVData.Row>();
            string key = string.Empty;
            foreach (var row in rows)
            {
                string rowKey = keySelector(row);
                if (currentList.Count > 0 && rowKey != key && rowKey.IsNullOrEmpty() == false)
                {
                    result.Add(currentList);
                    currentList = new List<TSVData.Row>();
                }
                if (currentList.Count == 0)
                    key = rowKey;

                currentList.Add(row);
            }
            if (currentList.Count > 0)
            {
                result.Add(currentList);
            }
            return result;
        }

        /// <summary>
        /// Starts a new block before the current row whenever splitPredicate(previous, current) is
        /// true; the first row is never tested. For rows 1, 2, 5, 6 with a predicate of "gap larger
        /// than 1", the result is [[1, 2], [5, 6]]. Empty input returns an empty list.
        /// </summary>
        public static List<List<TSVData.Row>> GetSplitRows(this IEnumerable<TSVData.Row> rows, Func<TSVData.Row, TSVData.Row, bool> splitPredicate)
        {
            List<List<TSVData.Row>> result = new List<List<TSVData.Row>>();

            List<TSVData.Row> currentList = new List<TSVData.Row>();
            TSVData.Row previousRow = null;

            foreach (var row in rows)
            {
                if (previousRow == null)
                {
                    previousRow = row;
                    currentList.Add(row);
                    continue;
                }

                if (splitPredicate(previousRow, row))
                {
                    result.Add(currentList);
                    currentList = new List<TSVData.Row>();
                }
                currentList.Add(row);
                previousRow = row;
            }
            if (currentList.Count > 0)
            {
                result.Add(currentList);
            }
            return result;
        }

        public static void AddArrayElement<T>(ref T[] array, T element)
        {
            // Appends at the current length, growing the array by one; a null array stays null
            // because the overload below returns early.
            AddArrayElement(ref array, element, array == null ? 0 : array.Length);
        }

        public static void AddArrayElement<T>(ref T[] array, T element, int position)
        {
            if (array == null) return;
            if (position < 0) return;
            // Past the end, the array grows to position + 1 and the gap keeps default values:
            // length 2 with position 4 gives length 5, with indices 2 and 3 at default. A position
            // inside the array overwrites, and a negative position is ignored.
            if (array.Length <= position)
            {
                Array.Resize(ref array, position + 1);
            }
            array[position] = element;
        }

        /// <summary>
        /// Returns the operator at the start of rawString by prefix match, so "&gt;=10" gives
        /// "&gt;=", or an empty string when none matches; the rest of the text is not checked.
        /// </summary>
        public static string GetBoolOpStringFrom(string rawString)
        {
            foreach (var kvp in boolOpMap)
            {
                if (rawString.StartsWith(kvp.Key))
                    return kvp.Key;
            }
            return string.Empty;
        }

        public static BoolOpType ToBoolOp(this string rawString, BoolOpType defaultOp = BoolOpType.Ignored)
        {
            // Needs the exact operator text with no spaces or operand: " >=" or ">=10" give
            // defaultOp, which is Ignored unless the caller passes another.
            return boolOpMap.TryGetValue(rawString, out BoolOpType op) ? op : defaultOp;
        }
    }
}
