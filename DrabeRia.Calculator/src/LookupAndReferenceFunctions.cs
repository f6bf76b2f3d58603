/*
 * Implements lookup functions over values held in formula arguments. VLookUp and ChooseRows treat
 * a RangeList as a flat, row-by-row list of cells and recover its shape by parsing the range
 * argument's token text with the same regex, so the list order and the bracket numbers must agree.
 * Most of their failures return a CalculationErrorValue carrying the current field's
 * DefaultValueOnError, or an empty string when there is none.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace DrabeRia.Calculator
{
    public class LookupAndReferenceFunctions
    {
        public static async Task<ICalculationValue> Choose(IFunctionArguments functionArguments, CalculatorContext context)
        {
            if (functionArguments.ArgumentCount == 0) { return null; }
            // Argument 0 is the index itself, so index 1 picks argument 1, and a fractional index
            // such as 2.7 is cut to 2 by the cast below.
            var index = TextFunctions.Value(await functionArguments.GetArgument(0, false));
            if (index == null || index == 0) { return null; }

            return await functionArguments.GetArgument((int)index.Value, true);
        }

        public static async Task<ICalculationValue> VLookUp(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var valueToFind = await functionArguments.GetArgument(0, false);
            var range = await functionArguments.GetArgument(1, false) as RangeList;
            var columnIndex = await functionArguments.GetArgument(2, false);

            if (valueToFind == null || range == null || columnIndex == null || columnIndex.Value == null)
            {
                return new CalculationErrorValue(context.CurrentField?.DefaultValueOnError ?? "");
            }

            var rangeText = functionArguments.GetNodeForArgument(1).Token.Value;
            // Matches an optional bracketed prefix ending in '!', then four numbers in the form
            // [a][b]:[c][d]; groups 2 to 5 hold them.
            string rangePattern = @"(\[.*\]!)?\[(\d+)\]\[(\d+)\]:\[(\d+)\]\[(\d+)\]";
            var rangeMatch = Regex.Match(rangeText, rangePattern, RegexOptions.IgnoreCase);
            if (!rangeMatch.Success)
            {
                return new CalculationErrorValue(context.CurrentField?.DefaultValueOnError ?? "");
            }
            int rowStart = int.Parse(rangeMatch.Groups[2].Value);
            int columnStart = int.Parse(rangeMatch.Groups[3].Value);
            int rowEnd = int.Parse(rangeMatch.Groups[4].Value);
            int columnEnd = int.Parse(rangeMatch.Groups[5].Value);
            // The span of the first and third numbers is used as the row width, and the span of
            // the second and fourth as the row count; for [1][1]:[3][5] that is 3 cells per row
            // and 5 rows.
            int columnTotal = rowEnd - rowStart + 1;
            int rowTotal = columnEnd - columnStart + 1;
            var columnNumber = TextFunctions.Value(columnIndex);
            if (columnNumber == null)
            {
                return new CalculationErrorValue(context.CurrentField?.DefaultValueOnError ?? "");
            }
            int column = (int)columnNumber.Value;

            if (column <= 0 || column > columnTotal)
            {
                return new CalculationErrorValue(context.CurrentField?.DefaultValueOnError ?? "");
            }
            // Only the first cell of each row is compared, as text, so the number 1 and the string
            // "1" match; with width 3 and column 2, a match on the second row (j = 1) returns item
            // 3 + 1 = 4.
            for (int j = 0; j < rowTotal; j++)
            {
                var rowStartIndex = j * columnTotal;
                object compareValue = rowStartIndex < range.Count ? range[rowStartIndex]?.Value : null;
                if (valueToFind?.Value != null && compareValue != null)
                {
                    if (compareValue.ToString() == valueToFind?.Value.ToString())
                    {
                        int valueToReturnIndex = rowStartIndex + (column - 1);
                        return new CalculationValue() { Value = valueToReturnIndex < range.Count ? range[valueToReturnIndex]?.Value : null };
                    }
                }
            }
            return new CalculationErrorValue(context.CurrentField?.DefaultValueOnError ?? "");
        }

        public static async Task<ICalculationValue> ChooseRows(IFunctionArguments functionArguments, CalculatorContext context)
        {
            var args = await functionArguments.GetAllArguments();
            if (args == null || args.Length < 2) { return null; }

            var range = args[0] as RangeList;
            if (range == null) { return null; }
            if (args[1]?.Value == null) { return null; }

            var rangeText = functionArguments.GetNodeForArgument(0).Token.Value;
            string rangePattern = @"(\[.*\]!)?\[(\d+)\]\[(\d+)\]:\[(\d+)\]\[(\d+)\]";
            var rangeMatch = Regex.Match(rangeText, rangePattern, RegexOptions.IgnoreCase);
            if (!rangeMatch.Success)
            {
                return new CalculationErrorValue(context.CurrentField?.DefaultValueOnError ?? "");
            }

            if (rangeMatch.Groups.Count < 6)
            {
                return new CalculationErrorValue(context.CurrentField?.DefaultValueOnError ?? "");
            }
            int rowStart = int.Parse(rangeMatch.Groups[2].Value);
            int columnStart = int.Parse(rangeMatch.Groups[3].Value);
            int rowEnd = int.Parse(rangeMatch.Groups[4].Value);
            int columnEnd = int.Parse(rangeMatch.Groups[5].Value);

            // Bracket numbers are 1-based, and each end must not be below its start.
            if (rowStart <= 0 || columnStart <= 0 || rowEnd <= 0 || columnEnd <= 0 || rowEnd < rowStart || columnEnd < columnStart)
            {
                return new CalculationErrorValue(context.CurrentField?.DefaultValueOnError ?? "");
            }

            int columnsCount = rowEnd - rowStart + 1;
            List<int> rowIndices = new List<int>();
            // All arguments are scanned; the range itself is skipped by the type check, so every
            // later argument counts as row numbers.
            foreach (ICalculationValue rowObject in args)
            {
                if (rowObject is RangeList) { continue; }
                if (rowObject == null) { continue; }
                // if we have a comma delimited list of indexes, unpack it
                var rowString = rowObject.Value as string;
                if (rowString != null)
                {
                    // A comma-separated string such as "1,3" adds each parsable piece; the whole
                    // string then fails the parse below, so rows are not added twice. A plain "2"
                    // or a number is added only by that parse.
                    if (rowString?.Contains(",") ?? true)
                    {
                        foreach (var row in rowString.Split(','))
                        {
                            if (int.TryParse(row, out int resultValue))
                            {
                                // Row numbers are 1-based in formulas and stored 0-based here.
                                rowIndices.Add(resultValue - 1);
                            }
                        }
                    }
                }
                if (int.TryParse(rowObject.Value?.ToString(), out int rowResult))
                {
                    rowIndices.Add(rowResult - 1);
                }
            }
            RangeList returnList = new RangeList();
            for (int i = 0; i < rowIndices.Count; i++)
            {
                List<ICalculationValue> rowItems = new List<ICalculationValue>();
                for (int j = 0; j < columnsCount; j++)
                {
                    var index = (rowIndices[i] * columnsCount) + j;
                    // Indices outside the list, including those from row 0 or negative rows, add
                    // null so each selected row still yields exactly columnsCount items; e.g. with
                    // width 3, row 2 takes items 3, 4 and 5.
                    if (index >= 0 && index < range.Count)
                    {
                        rowItems.Add(range[index]);
                    } else
                    {
                        rowItems.Add(null);
                    }
                }
                returnList.AddRange(rowItems);
            }
            // The result is a CalculationValue wrapping the flat list, not the RangeList itself,
            // and its value is null when no rows were selected.
            return new CalculationValue() { Value = returnList.Count >= 1 ? returnList : null };
        }
    }
}
