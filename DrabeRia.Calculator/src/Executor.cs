/*
 * Turns spreadsheet-style formula strings into an operator tree and evaluates it, and also
 * extracts the field, cell and environment references a formula depends on. Parser.GetTokens
 * produces flat tokens, AddGroupings wraps function calls and their arguments in extra
 * parentheses, and GetTokenTree runs a shunting-yard pass over them that yields a TokenNode tree.
 * InnerExec walks that tree recursively: it reads number and text operands directly, resolves
 * range operands through the CalculatorContext, and dispatches operators and functions to the
 * context's dialect by token text. Evaluation and GetFormulaRanges both decode references with
 * GetCellRangeNames, so the dependency names reported for a formula are the same names evaluation
 * asks the context for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Globalization;
using Newtonsoft.Json;

namespace DrabeRia.Calculator
{
    public static class Executor
    {

        /// <summary>
        /// Called for each token GetTokenTree cannot place. The default does nothing, so such
        /// tokens are dropped silently unless a caller assigns a handler that throws or logs.
        /// </summary>
        public static Action<F_token> ThrowToken = new Action<F_token>((F_token token) => { });


        public static TokenNode GetTokenTreeForFormula(String formula)
        {
            // AddGroupings must run before GetTokenTree, because the tree builder relies on the
            // inserted parentheses to keep a function's arguments under the function node, and it
            // ignores function-stop tokens itself.
            return Executor.GetTokenTree(Executor.AddGroupings(Parser.GetTokens(formula)));
        }

        public static async Task<ICalculationValue> ExecRaw(string formula, CalculatorContext context)
        {
            // Text that is blank or lacks a leading '=' is a literal, not a formula, so it comes
            // back unchanged as the value; for example "42" or "abc" is never parsed.
            if (String.IsNullOrWhiteSpace(formula) || formula[0] != '=')
            {
                return new CalculationValue { Value = formula };
            }
            var tree = GetTokenTreeForFormula(formula);

            return await Executor.InnerExec(context, tree);
        }

        public static async Task<String> Exec(String formula, CalculatorContext context)
        {
            var calcValue = await ExecRaw(formula, context);
            // Returns null when evaluation yields no value, for example an empty range or a node
            // without a token.
            return calcValue?.ToString();
        }

        public static async Task<string> Format(string value, string format, CalculatorContext context)
        {
            // A blank format or an empty value skips formatting, and the value is returned as
            // given.
            if (!String.IsNullOrWhiteSpace(format) && !String.IsNullOrEmpty(value))
            {
                // A fresh context holding only the caller's dialect is used, so the format sees
                // none of the caller's data. Only "value" is set, holding the text being
                // formatted.
                context = new CalculatorContext(context.Dialect);
                context.SetData("value", new CalculationValue { Value = value });
                // A format starting with '=' is itself a formula that can refer to the formatted
                // text as "value". Any other format goes to TextFunctions.TextInner as the second
                // argument after the value.
                if (format.StartsWith("="))
                {
                    return await Exec(format, context);
                }
                else
                {
                    return (TextFunctions.TextInner(new ICalculationValue[] {
                        new CalculationValue(value),
                        new CalculationValue(format)
                    }, context)?.Value) as String;
                }
            }

            return value;
        }

        /// <summary>
        /// Collects a formula's dependencies by scanning its raw tokens without building a tree.
        /// Null input and text without a leading '=' give an empty list.
        /// </summary>
        public static List<Dependency> GetFormulaRanges(string formula, CalculatorContext context)
        {
            var names = new List<Dependency>();
            var ranges = new List<Dependency>();

            if (formula != null && formula.StartsWith("="))
            {
                var tokens = Parser.GetTokens(formula);
                for (var i = 0; i < tokens.Count; i++)
                {
                    // Clearing at the top of each iteration stops an earlier token's results from
                    // being added again; names has already copied them.
                    ranges.Clear();
                    var token = tokens[i];
                    if (token.Subtype == "range")
                    {
                        // EDITED_FIELD compared with a text literal, as in EDITED_FIELD="Price",
                        // yields a Medium-priority field dependency on "Price". The i < Count - 2
                        // check keeps tokens[i + 2] in bounds, and a blank literal adds nothing.
                        if (token.Value == "EDITED_FIELD")
                        {
                            if (i < tokens.Count - 2 && tokens[i + 1].Value == "=")
                            {
                                if (tokens[i + 2].Subtype == "text")
                                {
                                    if (!string.IsNullOrWhiteSpace(tokens[i + 2].Value))
                                    {
                                        ranges.Add(new Dependency(tokens[i + 2].Value, DependencyPriority.Medium, DependencyType.Field));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Every other range reference is decoded by GetCellRangeNames, whose
                            // new list replaces ranges for this token.
                            ranges = GetCellRangeNames(token, context);
                        }
                        if (ranges != null && ranges.Count > 0)
                        {
                            names.AddRange(ranges);
                        }
                    }
                }
            }

            return names;
        }

        /// <summary>
        /// Decodes one range token into dependency names. The rest of the reference is read as an
        /// environment range, a single [Field], a [column][row] cell, or a [c][r]:[c][r] block; any
        /// other shape yields an empty list.
        /// </summary>
        public static List<Dependency> GetCellRangeNames(F_token token, CalculatorContext context)
        {
            var dependencies = new List<Dependency>();
            // Default table, used when the reference carries no "Table!" prefix.
            var tableName = context.GetEnvironmentVariable("CURRENT_TABLE_NAME") as string;

            if (token.Subtype == "range")
            {
                string formula;
                // We handle names of subtables that contain table name by splitting and assigning
                if (token.Value.IndexOf("!", StringComparison.Ordinal) == -1)
                {
                    formula = token.Value;
                }
                else
                {
                    // Everything after the first '!' is the reference and everything before it is
                    // the table name, so "[Orders]![Qty][2]" gives table "Orders" and reference
                    // "[Qty][2]".
                    formula = token.Value.Substring(token.Value.IndexOf("!", StringComparison.Ordinal) + 1);
                    tableName = token.Value.Substring(0, token.Value.IndexOf("!", StringComparison.Ordinal));
                    // Removing square brackets aroung a table name
                    tableName = tableName.Replace("[", "").Replace("]", "");
                }

                if (context.IsEnvironmentRange(formula))
                {
                    dependencies.Add(new Dependency(formula, DependencyPriority.High, DependencyType.EnvironmentVariable));
                }
                else
                {
                    // Each match is one bracketed group with no nested brackets, such as "[Qty]"
                    // or "[3]".
                    var rx = new Regex(@"\[[^\[\]]*\]");
                    var matches = rx.Matches(formula);
                    var dotIndex = formula.IndexOf(":", StringComparison.Ordinal);
                    // One group is a field name, so "[Price]" gives the field dependency "Price".
                    // This test runs before the ':' check, so a reference with exactly one or two
                    // groups never reaches the block branch, even if it contains ':'.
                    if (matches.Count == 1)
                    {
                        dependencies.Add(new Dependency(GetMatchContent(matches[0]), DependencyPriority.High, DependencyType.Field));
                    }
                    else if (matches.Count == 2)
                    {
                        // Two groups are [column][row] in the table. The dependency is named
                        // "table column row" with 1-based numbers, so "[2][3]" in table T gives "T
                        // 2 3". Nothing is added when the table is not found.
                        var table = context.GetTable(tableName);
                        if (table != null)
                        {
                            var row = 0;
                            var col = 0;

                            CellFinder(matches, table, out row, out col);
                            dependencies.Add(new Dependency(tableName + " " + (col + 1) + " " + (row + 1), DependencyPriority.High, DependencyType.Field));
                        }
                    }
                    else if (dotIndex > -1 && context.GetTable(tableName) != null)
                    {
                        // A block needs exactly two groups on each side of the ':', as in
                        // "[1][1]:[2][2]"; other shapes add nothing.
                        var beginning = rx.Matches(formula.Substring(0, dotIndex));
                        var end = rx.Matches(formula.Substring(dotIndex));
                        if (beginning.Count == 2 && end.Count == 2)
                        {
                            // maxRow and minCol receive the start cell, and minRow and maxCol
                            // receive the end cell. For example, "[1][1]:[2][2]" in table T covers
                            // rows 0..1 and columns 0..1, and the cells are added row by row as "T
                            // 1 1", "T 2 1", "T 1 2", "T 2 2". A start that lies after the end in
                            // either direction adds nothing.
                            int maxRow, maxCol, minRow, minCol = 0;
                            CellFinder(beginning, context.GetTable(tableName), out maxRow, out minCol);
                            CellFinder(end, context.GetTable(tableName), out minRow, out maxCol);
                            for (var row = maxRow; row <= minRow; row++)
                            {
                                for (var col = minCol; col <= maxCol; col++)
                                {
                                    dependencies.Add(new Dependency(tableName + " " + (col + 1) + " " + (row + 1), DependencyPriority.High, DependencyType.Field));
                                }
                            }
                        }
                    }
                }
            }

            return dependencies;
        }

        /// <summary>
        /// Reads a [column][row] pair, with matches[1] as the row and matches[0] as the column, and
        /// turns both into zero-based indexes. A numeric column is reduced by one. Otherwise the
        /// column is looked up by Name, and its SortOrder is used without adjustment. A row that
        /// does not parse becomes -1. An unknown column name leaves col at 0, because the failed
        /// TryParse set it.
        /// </summary>
        public static void CellFinder(MatchCollection matches, Table table, out int row, out int col)
        {
            int.TryParse(GetMatchContent(matches[1]), out row);
            // zero based index offsets!  (+1 vs -1)
            row = row - 1;
            var match = GetMatchContent(matches[0]);
            if (!int.TryParse(match, out col))
            {
                for (var i = 0; i < table.Columns.Count; i++)
                {
                    if (table.Columns[i].Name == match)
                    {
                        col = table.Columns[i].SortOrder;
                        return;
                    }
                }
            }
            else
            {
                col = col - 1;
            }
        }

        /// <summary>
        /// Evaluates a tree node recursively. Operators and functions are looked up in
        /// context.Dialect by token text. They receive their unevaluated child nodes, together with
        /// a callback into this method for evaluating them.
        /// </summary>
        internal static async Task<ICalculationValue> InnerExec(CalculatorContext context, TokenNode node)
        {
            // A node without a token evaluates to null.
            if (node.Token == null)
            {
                return null;
            }

            if (node.Token.Type == "operand")
            {
                if (node.Token.Subtype == "number")
                {
                    // Number tokens are parsed with the invariant culture, so "." decimals are
                    // read the same under any thread culture.
                    return new CalculationValue(decimal.Parse(node.Token.Value, CultureInfo.InvariantCulture));
                }
                if (node.Token.Subtype == "text")
                {
                    return new CalculationValue(node.Token.Value);
                }
                // A range operand resolves through GetCellRangeNames and the context. No values
                // gives null, a single value is returned on its own, and more than one value
                // returns the whole collection.
                if (node.Token.Subtype == "range")
                {
                    var names = GetCellRangeNames(node.Token, context);
                    var ranges = context.GetDataForRanges(names);
                    if (ranges.Count == 0)
                    {
                        return null;
                    }
                    if (ranges.Count == 1)
                    {
                        return ranges[0];
                    }
                    return ranges;
                }
            }
            else if (node.Token.Type == "operator-infix")
            {
                // Infix operators get Left and Right as arguments. Both binary and unary '-' reach
                // the dialect as "-", with two or one arguments respectively; the sub/neg split
                // exists only inside GetPriority.
                return (await context.Dialect.GetFunc(node.Token.Value).Invoke(GetFunctionArguments(new[] { node.Left, node.Right }, context), context));
            }
            else if (node.Token.Type == "operator-prefix")
            {
                // Prefix operators keep their operand in Left, as buildTree placed it.
                return (await context.Dialect.GetFunc(node.Token.Value).Invoke(GetFunctionArguments(new[] { node.Left }, context), context));
            }
            else if (node.Token.Type == "operator-postfix")
            {
                // Postfix operators such as '%' keep their operand in Right.
                return (await context.Dialect.GetFunc(node.Token.Value).Invoke(GetFunctionArguments(new[] { node.Right }, context), context));
            }
            else if (node.Token.Type == "function")
            {
                // A function's whole argument subtree sits in Right, because buildTree treats a
                // function node like a postfix operator. Comma nodes below it are flattened so
                // that each item becomes one argument.
                return (await context.Dialect.GetFunc(node.Token.Value).Invoke(GetFunctionArguments(new[] { node.Right }, context), context));
            }
            else if (node.Token.Type == "argument")
            {
                // Reached when a comma node is evaluated on its own rather than flattened under a
                // function. Both sides are evaluated at once and combined by ArgumentBuilder.Arg
                // into one RangeList.
                var left = await InnerExec(context, node.Left);
                var right = await InnerExec(context, node.Right);
                var list = new RangeList();
                list.AddRange(ArgumentBuilder.Arg(left, right));
                return list;
            }
            return null;
        }

        private static IFunctionArguments GetFunctionArguments(TokenNode[] nodes, CalculatorContext context)
        {
            // The callback closes over the current context, so arguments are evaluated in the same
            // context as their function.
            return new FunctionArguments(GetFlatArgumentArray(nodes), (node) => {
                return InnerExec(context, node);
            });
        }

        /// <summary>
        /// Replaces each comma node with its operands in left-to-right order, recursing through
        /// nested commas. SUM(a,b,c) is built as ((a,b),c), because commas of equal priority reduce
        /// leftmost first, and it flattens to [a, b, c]. Null children of a comma node are skipped.
        /// Every node passed in must have a token.
        /// </summary>
        private static TokenNode[] GetFlatArgumentArray(TokenNode[] nodes)
        {
            var list = new List<TokenNode>();
            foreach (var node in nodes)
            {
                if (node.Token.Type != "argument")
                {
                    list.Add(node);
                }
                else
                {
                    if (node.Left != null)
                    {
                        if (node.Left.Token.Type == "argument")
                        {
                            var arr = GetFlatArgumentArray(new[] { node.Left });
                            list.AddRange(arr);
                        }
                        else
                        {
                            list.Add(node.Left);
                        }
                    }

                    if (node.Right != null)
                    {
                        if (node.Right.Token.Type == "argument")
                        {
                            var arr = GetFlatArgumentArray(new[] { node.Right });
                            list.AddRange(arr);
                        }
                        else
                        {
                            list.Add(node.Right);
                        }
                    }
                }
            }
            return list.ToArray();
        }

        private static string GetMatchContent(Match match)
        {
            // Strips the enclosing brackets, so "[Qty]" gives "Qty".
            return match.Value.Substring(1, match.Value.Length - 2);
        }

        private static TokenNode GetTokenTree(List<F_token> tokens)

        {
            // This is a top-down implementation of Dijkstra's shunting yard 
            // algorithm, creating an Abstract Syntax Tree as we iterate through 
            // the tokens using a stack.
            var tree = new Stack<TokenNode>();
            var ops = new Stack<TokenNode>();

            // Reduces the top pending operator with operands from the tree stack, then pushes the
            // result back as one operand. Infix operators and commas take two operands: the
            // later-pushed one becomes Right and the earlier one Left. A prefix operator puts its
            // single operand in Left; every other operator, including a function node, puts it in
            // Right. Too few operands makes Stack.Pop throw InvalidOperationException.
            Action buildTree = () =>
            {
                TokenNode next = null;
                var newOp = ops.Pop();
                var newNode = tree.Pop();
                // Infix operators and argument separators 
                // connect two operands.
                if (newOp.Token.Type == "argument" || newOp.Token.Type == "operator-infix")
                {
                    // grab the next operand to connect
                    next = tree.Pop(); // left 
                }
                if (next == null)
                { // is prefix or postfix
                    if (newOp.Token.Type == "operator-prefix")
                    {
                        newOp.Left = newNode;
                    }
                    else
                    { // postfix 
                        newOp.Right = newNode;
                    }
                }
                else
                {  // infix 
                    newOp.Left = next;
                    newOp.Right = newNode;
                }
                tree.Push(newOp);
                return;
            };

            foreach (var token in tokens)
            {
                if (token.Type == "subexpression" && token.Subtype == "start")
                { // "("
                    ops.Push(new TokenNode { Token = token });
                }
                else if (token.Type == "operand")
                { // "a" || 1.234
                  // if we're dealing with an operand we can just shove
                  // it into the tree.
                    tree.Push(new TokenNode { Token = token });
                }
                else if (
                    (token.Type == "function" && token.Subtype == "start") || // ("SUM(")
                    (token.Type == "argument") ||
                    (token.Type == "operator-prefix") ||
                    (token.Type == "operator-infix") ||
                    (token.Type == "operator-postfix") // "%"
                    )
                {
                    var newOp = new TokenNode { Token = token };
                    // An operator is pushed without reducing when nothing is pending, when a "("
                    // is on top, or when the pending operator binds less tightly. For example, in
                    // 1+2*3 the "*" is pushed over "+".
                    if (ops.Count == 0 || // nothing on the stack
                        (ops.Peek().Token.Type == "subexpression" && ops.Peek().Token.Subtype == "start") || // "(" on top
                        Executor.GetPriority(ops.Peek().Token, newOp.Token) == -1
                        )
                    {
                        ops.Push(newOp);
                    }
                    else
                    {
                        // Equal priority also reduces, so operators of the same level group
                        // leftward: 8-3-2 is (8-3)-2, and 2^3^2 is (2^3)^2 = 64. Reduction stops
                        // at a "(", so it never crosses a grouping.
                        do
                        { // pop anything of greater or equal precedence
                            buildTree();
                            if (ops.Count <= 0 || (ops.Peek().Token.Type == "subexpression" && ops.Peek().Token.Subtype == "start"))
                            {
                                break;
                            }
                        } while (Executor.GetPriority(ops.Peek().Token, newOp.Token) >= 0);
                        // then add this operator to the stack
                        ops.Push(newOp);
                    }
                }
                else if (token.Type == "subexpression" && token.Subtype == "stop")
                { // ")" pop operators until the matching "("
                    while (ops.Count > 0 && !(ops.Peek().Token.Type == "subexpression" && ops.Peek().Token.Subtype == "start"))
                    {
                        buildTree();
                    }
                    // Discards the matching "(". A ")" with no "(" left makes this Pop throw
                    // InvalidOperationException.
                    ops.Pop();
                }
                else if (token.Type == "function" && token.Subtype == "stop")
                {
                }
                else
                {
                    // Any other token type goes to ThrowToken and is left out of the tree unless
                    // the handler throws.
                    Executor.ThrowToken(token);
                }
            } // finished 
            // Operators still pending at the end are reduced in stack order.
            while (ops.Count > 0) // just add whatever is left on the stack
            {
                buildTree();
            }
            // The operand left on top is the root. An empty token list makes this Pop throw
            // InvalidOperationException.
            return tree.Pop(); // and return the root node
        }

        /// <summary>
        /// Binding strength for each operator key, where a higher value binds tighter. Comparisons
        /// bind loosest and ":" binds tightest. "neg" outranks "^", so -2^2 reduces the negation
        /// first and means (-2)^2 = 4. Keys that are not listed, such as function names, count as
        /// 1000 in GetPriority.
        /// </summary>
        public static readonly Dictionary<string, double> Precedence = new Dictionary<string, double>
            {
                { "=",       0.1 },
                { "<",       0.1 },
                { ">",       0.1 },
                { "<=",       0.1 },
                { ">=",       0.1 },
                { "<>",       0.1 },
                { "&",       1.0 },
                { "+",       2.0 },
                { "sub",     2.0 },
                { "*",       3.0 },
                { "/",       3.0 },
                { "^",       4.0 },
                { "%",       5.0 },
                { "neg",     6.0 },
                { ",",       7.0 },
                { "",        8.0 },
                { " ",       8.0 },
                { ":",       9.0 }
            };


        /// <summary>
        /// Returns -1, 0 or 1 when op1 binds looser than, as tightly as, or tighter than op2. A '-'
        /// token is keyed "sub" when its subtype is "math" and "neg" otherwise.
        /// </summary>
        private static double GetPriority(F_token op1, F_token op2)
        {
            // there are no unary "-" or binary "-"
            // just sub or neg.
            var op1Key = op1.Value != "-" ? op1.Value : op1.Subtype == "math" ? "sub" : "neg";
            var op2Key = op2.Value != "-" ? op2.Value : op2.Subtype == "math" ? "sub" : "neg";
            var op1Value = Precedence.ContainsKey(op1Key) ? Precedence[op1Key] : 1000.0;
            var op2Value = Precedence.ContainsKey(op2Key) ? Precedence[op2Key] : 1000.0;

            // A comma paired with a function scores 2000, against the function's usual 1000. With
            // a function pending, an arriving comma is therefore pushed instead of reducing the
            // function early, and the function ends up above its arguments.
            if (op1.Type == "function" && op2.Type == "argument")
            {
                op2Value = 2000.0;
            }
            else if (op2.Type == "function" && op1.Type == "argument")
            {
                op1Value = 2000.0;
            }

            return op1Value == op2Value ? 0 : op1Value < op2Value ? -1 : 1;
        }


        /// <summary>
        /// Rewrites the token list so that each function call is fenced by extra parentheses and
        /// each argument sits in its own group. SUM(a,b) becomes ( SUM( ( a ) , ( b ) ) ), with the
        /// function-stop token between the last two ")". GetTokenTree can then treat the argument
        /// list like any parenthesized subexpression. Inserted tokens carry empty values and take
        /// their positions from the token they surround.
        /// </summary>
        private static List<F_token> AddGroupings(List<F_token> tokens)
        {
            var result = new List<F_token>();

            foreach (var token in tokens)
            {
                if (token.Type == "function")
                {
                    if (token.Subtype == "start")
                    {
                        // func(A1:B1, 3) -->
                        // func(
                        //      ( A1:B1 , 3 
                        //                ) 
                        // )
                        result.Add(new F_token { Value = "", Type = "subexpression", Subtype = "start", Position = token.Position, Formula = token.Formula });
                        result.Add(token);
                        result.Add(new F_token { Value = "", Type = "subexpression", Subtype = "start", Position = token.Position + token.Value.Length, Formula = token.Formula });
                    }
                    else if (token.Subtype == "stop")
                    {
                        // special case sum()
                        if (result.Count > 0 && result[result.Count - 1].Type == "subexpression" && result[result.Count - 1].Subtype == "start")
                        {
                            // func (xxx  -- > add 0 to add func (xxx 0 )
                            result.Add(new F_token { Value = "0", Type = "operand", Subtype = "number", Position = token.Position, Formula = token.Formula });
                        }
                        // An empty call such as SUM() has just received a literal 0 operand, so
                        // the function node gets an operand of its own when GetTokenTree reduces
                        // it, and SUM() evaluates as SUM(0).
                        result.Add(new F_token { Value = "", Type = "subexpression", Subtype = "stop", Position = token.Position, Formula = token.Formula });
                        result.Add(token);
                        result.Add(new F_token { Value = "", Type = "subexpression", Subtype = "stop", Position = token.Position + token.Value.Length, Formula = token.Formula });
                    }
                    else
                    {
                        result.Add(token);
                    }
                }
                else if (token.Type == "argument")
                {
                    // func(A1:B1, 3) -->
                    // func(
                    //      ( A1:B1 ) , ( 3 
                    //                      )
                    // )
                    result.Add(new F_token { Value = "", Type = "subexpression", Subtype = "stop", Position = token.Position, Formula = token.Formula });
                    // Closing the current argument group before the comma and opening a new one
                    // after it keeps each argument's operators from reducing across the comma.
                    result.Add(token);
                    result.Add(new F_token { Value = "", Type = "subexpression", Subtype = "start", Position = token.Position + token.Value.Length, Formula = token.Formula });
                }
                else
                {
                    result.Add(token);
                }
            }
            return result;
        }
    }
}
