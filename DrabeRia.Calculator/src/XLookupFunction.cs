/*
 * Implements a spreadsheet-style XLOOKUP. It reads a lookup value, lookup and return ranges, a
 * not-found value, a match mode and a search mode, then finds a flat index in the lookup range by
 * exact, exact-or-neighbouring, or wildcard matching. Range geometry is recovered by parsing the
 * argument token text for column/row corner coordinates. With known geometry a vertical lookup
 * returns a row of the return range and a horizontal one a column; without it, the single item at
 * the same flat index is returned. Any exception during the search falls back to the not-found
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

// ReSharper disable once CheckNamespace

namespace DrabeRia.Calculator
{
    public class XLookupFunction
    {
        /// <summary>
        /// Unset means the range's corner coordinates could not be parsed from its token.
        /// </summary>
        private enum RangeDirection
        {
            Unset,
            Both,
            Vertical,
            Horizontal
        }

        /// <summary>
        /// Pairs the flattened range values with optional corner coordinates; the row and column
        /// helpers assume row-major order.
        /// </summary>
        private class RangeValue
        {
            public RangeList Value { get; set; }
            public int? StartColumnNumber { get; set; }
            public int? StartRowNumber { get; set; }
            public int? EndColumnNumber { get; set; }
            public int? EndRowNumber { get; set; }

            /// <summary>
            /// Inclusive count: rows 2 to 5 give 4. The result is null if either end is null.
            /// </summary>
            public int? RowCount => EndRowNumber - StartRowNumber + 1;

            public int? ColumnCount => EndColumnNumber - StartColumnNumber + 1;

            /// <summary>
            /// A single cell (1 by 1) counts as Horizontal, as does any one-row range.
            /// </summary>
            public RangeDirection Direction
            {
                get
                {
                    if (StartColumnNumber == null || StartRowNumber == null || EndColumnNumber == null ||
                        EndRowNumber == null)
                    {
                        return RangeDirection.Unset;
                    }

                    if (RowCount > 1 && ColumnCount > 1)
                    {
                        return RangeDirection.Both;
                    }

                    if (RowCount > 1)
                    {
                        return RangeDirection.Vertical;
                    }

                    return RangeDirection.Horizontal;
                }
            }

            public RangeList GetColumnValues(int columnIndex)
            {
                var list = new RangeList();
                // Steps through the flat list by the column count, e.g. 3 columns, 6 cells,
                // columnIndex 1 gives cells 1 and 4.
                for (int i = columnIndex; i < Value.Count; i+=ColumnCount ?? 0)
                {
                    list.Add(Value[i]);
                }

                return list;
            }
            
            public RangeList GetRowValues(int rowIndex)
            {
                var list = new RangeList();
                // Takes one row-sized slice, e.g. 3 columns, rowIndex 1 gives cells 3, 4, 5; with
                // no column count the upper bound is 0 and the result is empty.
                for (int i = rowIndex * (ColumnCount ?? 0); i < Value.Count && i < ((rowIndex + 1) * (ColumnCount ?? 0)); i++)
                {
                    list.Add(Value[i]);
                }

                return list;
            }
        }

        /// <summary>
        /// Keeps each item's original position so that a match found in a derived list can be
        /// mapped back to the lookup range.
        /// </summary>
        private class ArrayItemWithOriginalIndex : IComparable<ArrayItemWithOriginalIndex>
        {
            public object Item { get; set; }
            public int Index { get; set; }

            public int CompareTo(ArrayItemWithOriginalIndex other)
            {
                var thisComparableValue = ConvertToSortableValue(Item);
                var otherComparableValue = ConvertToSortableValue(other.Item);

                // Numeric comparison applies only when both sides convert to numbers; for example,
                // the string "10" and the int 9 compare as 10 against 9.
                if (thisComparableValue is int or double or decimal or float)
                {
                    if (otherComparableValue is int or double or decimal or float)
                    {
                        return Convert.ToDecimal(thisComparableValue).CompareTo(Convert.ToDecimal(otherComparableValue));
                    }
                }

                // Otherwise the raw items are ordered by culture-sensitive comparison of their
                // string forms.
                return Item.ToString().CompareTo(other.Item.ToString());
            }
        }

        /// <summary>
        /// Arguments by position: 0 lookup value, 1 lookup range, 2 return range, 3 not-found
        /// value, 4 match mode (default 0), 5 search mode (default 1).
        /// </summary>
        public static async Task<ICalculationValue> XLookup(IFunctionArguments functionArguments,
            CalculatorContext context)
        {
            ICalculationValue lookupValue = await functionArguments.GetArgument(0);
            RangeValue lookupArray = await GetRangeValue(functionArguments, 1);
            RangeValue returnArray = await GetRangeValue(functionArguments, 2);
            object ifNotFound = (await functionArguments.GetArgument(3))?.Value;
            var matchMode = await GetArgumentWithDefault(functionArguments, 4, 0);
            var searchMode = await GetArgumentWithDefault(functionArguments, 5, 1);

            // A missing lookup value, a lookup or return argument that is not a range, or a
            // two-dimensional lookup range is reported as an error carrying the current field's
            // error default.
            if (lookupValue?.Value == null || lookupArray == null || returnArray == null ||
                lookupArray.Direction == RangeDirection.Both)
            {
                return new CalculationErrorValue(context.CurrentField?.DefaultValueOnError ?? "");
            }

            try
            {
                // Stays -1 unless some mode finds a match.
                var itemIndex = -1;

                // Find Exact Match
                if (matchMode == 0)
                {
                    var array = lookupArray.Value.ToArray();

                    // Exact mode compares lower-cased string forms; search mode -1 scans from the
                    // end, and any other value scans from the start.
                    itemIndex = FindIndexUsingSearchMode(array, item =>
                        item != null && item.ToString().ToLower() == lookupValue.ToString().ToLower(), searchMode);
                }
                // Find Exact Match or exact match or next smallest item (-1) or next largest item (1)
                else if (matchMode == 1 || matchMode == -1)
                {
                    object[] array = lookupArray.Value.ToArray();
                    // Modes 1 and -1 first try the same exact match as mode 0 and only go on to
                    // approximate matching when it fails.
                    itemIndex = FindIndexUsingSearchMode(array, item => 
                        item != null && item.ToString().ToLower() == lookupValue.ToString().ToLower(),
                        searchMode);

                    // If we didn't find an exact match, look for the next smallest or next largest item
                    if (itemIndex == -1)
                    {
                        // Grab the full array of values to be searched, with their original indexes
                        array = lookupArray.Value.ToArray();
                        // The lookup value is inserted among the non-null items and the list is
                        // sorted; its neighbour in sorted order is the next smaller (-1) or next
                        // larger (1) item. If the sorted list reads 10, 20, lookup, 30, mode -1
                        // picks 20.
                        var tempArray = GetArrayWithOriginalIndex(array);

                        // Remove the blanks
                        var tempSortedArray = tempArray.Where(x => x.Item != null).ToList();

                        // Add the lookup value
                        tempSortedArray.Add(new ArrayItemWithOriginalIndex
                        {
                            Item = lookupValue
                        });

                        // Sort it appropriately
                        tempSortedArray.Sort();

                        // Get the sorted sorting array, search for the new inserted item
                        array = tempSortedArray.ToArray();
                        // Locates the inserted entry by Equals against the lookup value itself.
                        var idx = FindFirstIndex(array, item =>
                            item != null && ((ArrayItemWithOriginalIndex)item).Item.Equals(lookupValue));
                        // If the lookup value sorts first under -1 or last under 1, this leaves
                        // the range, and the result stays -1.
                        var tempIndex = matchMode == -1 ? idx - 1 : idx + 1;

                        // Make sure we're still in range
                        if (tempIndex > -1 && tempIndex < tempSortedArray.Count)
                        {
                            // if so, search *using the original array* for the item that matches the next (or previous) exact item (after sorting if we're using the sortorder from the original array) so that we match the correct datatypes
                            array = lookupArray.Value.ToArray();
                            // Maps the neighbour back by exact, case-sensitive string comparison
                            // on the original values, so the search mode decides which duplicate
                            // wins.
                            itemIndex = FindIndexUsingSearchMode(array, item => 
                                item != null && item.ToString() == tempSortedArray[tempIndex].Item.ToString(), 
                                searchMode);
                        }
                    }
                }
                // Wildcard match
                else if (matchMode == 2)
                {
                    // Get the full array of values to be searched in, with the original indexes
                    var array = lookupArray.Value.ToArray();
                    // Wildcard mode: every regex metacharacter except ? and * is escaped, then ?
                    // becomes "." and * becomes ".*" unless preceded by ~. The backslash is
                    // escaped first so that later escapes are not doubled. Example: "a?c*" becomes
                    // "^a.c.*$".
                    var tempArray = GetArrayWithOriginalIndex(array);

                    // Escape our values (excluding wildcards) for proper regex
                    var pattern = "^" + lookupValue.ToString().Replace(@"\", @"\\")
                        .Replace(".", @"\.")
                        .Replace("^", @"\^")
                        .Replace("$", @"\$")
                        .Replace("[", @"\[")
                        .Replace("]", @"\]")
                        .Replace("(", @"\(")
                        .Replace(")", @"\)")
                        .Replace("+", @"\+")
                        .Replace("|", @"\|")
                        .Replace("{", @"\{")
                        .Replace("}", @"\}") + "$";

                    // Replace wildcards from the formula with wildcards for regex
                    pattern = Regex.Replace(pattern, @"(?<!~)\?", ".");
                    // Runs after the wildcard conversion, so "5~?" ends as "^5\?$", a literal
                    // question mark.
                    pattern = pattern.Replace("~?", @"\?");

                    pattern = Regex.Replace(pattern, @"(?<!~)\*", @".*");
                    pattern = pattern.Replace("~*", @"\*");
                
                    // Return the items in the value as well as the original index numbers
                    var wildcardValues = tempArray.Where(x => x.Item != null && Regex.IsMatch(x.Item.ToString(), pattern, RegexOptions.IgnoreCase)).ToList();
                    if (wildcardValues.Count > 0)
                    {
                        // Uses the stored original index: the last match for search mode -1,
                        // otherwise the first.
                        itemIndex = searchMode == -1 ? wildcardValues.Last().Index : wildcardValues.First().Index;
                    }
                }
                
                // Check to make sure we got a value and that the value is not out of range
                if (itemIndex > -1 && returnArray.Value.Count > itemIndex)
                {
                    // If we have no direction, or they specified the full column/row, just return that item
                    if (lookupArray.Direction == RangeDirection.Unset || returnArray.Direction == RangeDirection.Unset)
                    {
                        // Without parsed geometry on either range, the same flat position is
                        // returned directly.
                        return returnArray.Value[itemIndex];
                    }

                    // we're getting a horizontal or vertical set of results to return
                    RangeList returnedValues;
                    // A vertical lookup's index is a row number, so that row of the return range
                    // is returned; a horizontal lookup's index selects a column. For a 3-column
                    // return range, a vertical match at 2 returns cells 6, 7, 8.
                    if (lookupArray.Direction == RangeDirection.Vertical)
                    {
                        returnedValues = returnArray.GetRowValues(itemIndex);
                    }
                    else
                    {
                        returnedValues = returnArray.GetColumnValues(itemIndex);
                    }

                    // if we have any values, return a multi-value, else fall through to returning the not found value
                    if (returnedValues.Count > 1)
                    {
                        // Several cells are returned together as the range list.
                        return returnedValues;
                    }

                    if (returnedValues.Count == 1)
                    {
                        // A single cell is unwrapped; an empty slice falls through to the
                        // not-found result.
                        return returnedValues[0];
                    }
                }
            }
            catch
            {
            }

            // Not-found is a plain value, not an error; without a supplied not-found value it is
            // an empty string.
            return new CalculationValue { Value = ifNotFound ?? "" };
        }

        /// <summary>
        /// Builds the item/position pairs in source order; positions start at 0.
        /// </summary>
        private static List<ArrayItemWithOriginalIndex> GetArrayWithOriginalIndex(object[] array)
        {
            var returnList = new List<ArrayItemWithOriginalIndex>();

            for (int i = 0; i < array.Length; i++)
            {
                returnList.Add(new ArrayItemWithOriginalIndex()
                {
                    Item = array[i],
                    Index = i
                });
            }

            return returnList;
        }

        /// <summary>
        /// Null passes through unchanged; nulls are removed before the sort that calls this. Text
        /// that parses as a decimal sorts as a number.
        /// </summary>
        private static object ConvertToSortableValue(object value)
        {
            // Handle simple .NET types that can be compared directly
            if (value == null || value is int or double or decimal or float)
            {
                return value;
            }

            // Try to parse the input string value to decimal.
            if (decimal.TryParse(value.ToString(), out var decimalValue))
            {
                return decimalValue;
            }

            // if we haven't returned anything yet, return a string version of the value
            return value.ToString();
        }

        /// <summary>
        /// Search mode -1 scans backwards; every other value scans forwards.
        /// </summary>
        private static int FindIndexUsingSearchMode(object[] array, Func<object, bool> comparer, int searchMode)
        {
            return searchMode == -1 ? FindLastIndex(array, comparer) : FindFirstIndex(array, comparer);
        }

        /// <summary>
        /// Returns -1 when nothing matches, including for an empty array.
        /// </summary>
        private static int FindFirstIndex(object[] array, Func<object, bool> comparer)
        {
            for (int i = 0; i < array.Length; i++)
            {
                if (comparer(array[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        private static int FindLastIndex(object[] array, Func<object, bool> comparer)
        {
            for (int i = array.Length - 1; i >= 0; i--)
            {
                if (comparer(array[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// An int value is used as is; otherwise the argument's string form is parsed, and a
        /// missing argument or unparsable text gives the default.
        /// </summary>
        private static async Task<int> GetArgumentWithDefault(IFunctionArguments functionArguments, int index,
            int defaultValue)
        {
            var arg = await functionArguments.GetArgument(index);
            if (arg?.Value is int)
            {
                return (int)arg?.Value;
            }

            var parsed = int.TryParse(arg?.ToString(), out int result);
            if (parsed)
            {
                return result;
            }

            return defaultValue;
        }

        private static async Task<RangeValue> GetRangeValue(IFunctionArguments functionArguments, int index)
        {
            // Anything that does not evaluate to a range list yields null, which the caller
            // reports as an error.
            var range = await functionArguments.GetArgument(index) as RangeList;

            if (range == null)
            {
                return null;
            }

            // An optional bracketed prefix with "!", then [column][row]:[column][row]. Groups 2 to
            // 5 are start column, start row, end column and end row: "[1][2]:[1][10]" is one
            // column by nine rows, so Vertical.
            var colRow = "(\\[.*\\]!)?\\[(\\d+)\\]\\[(\\d+)\\]:\\[(\\d+)\\]\\[(\\d+)\\]";
            var addressToken = functionArguments.GetNodeForArgument(index).Token.Value;
            var match = Regex.Match(addressToken, colRow, RegexOptions.IgnoreCase);
            if (match.Success)
            {
                return new RangeValue
                {
                    Value = range,
                    StartColumnNumber = int.Parse(match.Groups[2].Value),
                    StartRowNumber = int.Parse(match.Groups[3].Value),
                    EndColumnNumber = int.Parse(match.Groups[4].Value),
                    EndRowNumber = int.Parse(match.Groups[5].Value)
                };
            }
            
            // With no coordinates the direction is Unset, so the lookup falls back to flat
            // indexing.
            return new RangeValue
            {
                Value = range
            };
        }
    }
}
