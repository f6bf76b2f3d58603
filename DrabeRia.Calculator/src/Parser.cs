using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DrabeRia.Calculator
{
    /// <summary>
    /// Splits a formula such as =SUM([Qty], 2) * 3 into the flat token list that Executor turns
    /// into a tree. The leading "=" is optional. Position is the token's index in the formula and
    /// Formula its source text; for a LAMBDA parameter that text is the parameter name.
    /// </summary>
    public static class Parser
    {
        /// <summary>
        /// "=" is in this set, so after the optional leading one any "=" is the comparison
        /// operator.
        /// </summary>
        private const string Operators = "+-*/^&=<>";

        public static List<F_token> GetTokens(string formula)
        {
            formula = formula ?? "";
            var tokens = new List<F_token>();
            // Open functions and subexpressions, so ")" closes the right kind and "," knows
            // whether it separates arguments.
            var open = new Stack<F_token>();
            var operand = new StringBuilder();
            var operandStart = 0;
            // Only one leading "=" is skipped. In "==1" the second "=" becomes an infix "=" at the
            // start and fails as a missing operand.
            var i = formula.StartsWith("=") ? 1 : 0;

            // Ends the operand being collected, if any; its subtype is set in the second pass.
            Action<int> endOperand = (end) =>
            {
                if (operand.Length > 0)
                {
                    // Formula runs from the operand's first character up to end, the character
                    // that ended it. For example, in "[A]+1" the operand gets Formula "[A]".
                    tokens.Add(NewToken(operand.ToString(), "operand", "", operandStart, formula.Substring(operandStart, end - operandStart)));
                    operand.Clear();
                }
            };

            while (i < formula.Length)
            {
                var c = formula[i];
                if (c == '"')
                {
                    // Text; a doubled quote stands for one quote character.
                    endOperand(i);
                    var start = i++;
                    var text = new StringBuilder();
                    while (true)
                    {
                        if (i >= formula.Length)
                        {
                            throw new ParserException("Text not closed", NewToken(text.ToString(), "operand", "text", start, formula.Substring(start)));
                        }
                        if (formula[i] == '"')
                        {
                            // A doubled quote stays in the text: "a""b" yields the value a"b. The
                            // token's Formula keeps the quotes.
                            if (i + 1 < formula.Length && formula[i + 1] == '"')
                            {
                                text.Append('"');
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        text.Append(formula[i++]);
                    }
                    tokens.Add(NewToken(text.ToString(), "operand", "text", start, formula.Substring(start, i - start)));
                }
                else if (c == '[')
                {
                    // [Name], [col][row], Table![c][r]:[c][r]: brackets stay part of one range
                    // operand, whatever they hold.
                    if (operand.Length == 0)
                    {
                        // The start is kept when brackets follow collected text, so Table![c][r]
                        // is one operand starting at T.
                        operandStart = i;
                    }
                    // The first "]" after "[" closes it, so bracketed text cannot itself contain
                    // "]".
                    var close = formula.IndexOf(']', i);
                    if (close < 0)
                    {
                        throw new ParserException("Bracket not closed", NewToken(formula.Substring(operandStart), "operand", "range", operandStart, formula.Substring(operandStart)));
                    }
                    operand.Append(formula, i, close - i + 1);
                    i = close + 1;
                }
                else if (char.IsWhiteSpace(c))
                {
                    endOperand(i);
                    var start = i;
                    while (i < formula.Length && char.IsWhiteSpace(formula[i]))
                    {
                        i++;
                    }
                    // White space between two operands is the intersection operator; anywhere
                    // else it is dropped.
                    if (tokens.Count > 0 && EndsOperand(tokens[tokens.Count - 1]) && i < formula.Length &&
                        Operators.IndexOf(formula[i]) == -1 && ",)%".IndexOf(formula[i]) == -1)
                    {
                        tokens.Add(NewToken(" ", "operator-infix", "intersect", start, formula.Substring(start, i - start)));
                    }
                }
                else if ((c == '<' || c == '>') && i + 1 < formula.Length &&
                         (formula.Substring(i, 2) == ">=" || formula.Substring(i, 2) == "<=" || formula.Substring(i, 2) == "<>"))
                {
                    endOperand(i);
                    tokens.Add(NewToken(formula.Substring(i, 2), "operator-infix", "", i, formula.Substring(i, 2)));
                    i += 2;
                }
                else if (Operators.IndexOf(c) != -1)
                {
                    endOperand(i);
                    tokens.Add(NewToken(c.ToString(), "operator-infix", "", i, c.ToString()));
                    i++;
                }
                else if (c == '%')
                {
                    endOperand(i);
                    tokens.Add(NewToken("%", "operator-postfix", "", i, "%"));
                    i++;
                }
                else if (c == '(')
                {
                    F_token token;
                    if (operand.Length > 0)
                    {
                        // The text collected before "(" is the function name.
                        token = NewToken(operand.ToString().TrimStart('@'), "function", "start", operandStart, formula.Substring(operandStart, i + 1 - operandStart));
                        operand.Clear();
                    }
                    else
                    {
                        token = NewToken("", "subexpression", "start", i, "(");
                    }
                    tokens.Add(token);
                    open.Push(token);
                    i++;
                }
                else if (c == ',')
                {
                    endOperand(i);
                    // Inside a function "," separates arguments; elsewhere it is the union
                    // operator.
                    if (open.Count > 0 && open.Peek().Type == "function")
                    {
                        tokens.Add(NewToken(",", "argument", "", i, ","));
                    }
                    else
                    {
                        tokens.Add(NewToken(",", "operator-infix", "union", i, ","));
                    }
                    i++;
                }
                else if (c == ')')
                {
                    endOperand(i);
                    if (open.Count == 0)
                    {
                        throw new ParserException("Unexpected )", NewToken("", "subexpression", "stop", i, ")"));
                    }
                    // The stop gets the type of the start it closes, function or subexpression.
                    tokens.Add(NewToken("", open.Pop().Type, "stop", i, ")"));
                    i++;
                }
                else
                {
                    if (operand.Length == 0)
                    {
                        operandStart = i;
                    }
                    operand.Append(c);
                    i++;
                }
            }
            // Flushes an operand that runs to the end of the formula.
            endOperand(formula.Length);

            return SetSubtypes(tokens);
        }

        /// <summary>
        /// "-" and "+" after an operand are infix math, otherwise prefix; a prefix "+" does nothing
        /// and is dropped. Infix operators get logical/concatenate/math, operands
        /// number/logical/range. An operator left without an operand is a syntax error.
        /// </summary>
        private static List<F_token> SetSubtypes(List<F_token> tokens)
        {
            var result = new List<F_token>();
            foreach (var token in tokens)
            {
                var previous = result.Count > 0 ? result[result.Count - 1] : null;
                // previous is the last kept token. "=-2" gives a prefix "-", "=2*+3" drops the
                // "+", and "=1-2" keeps an infix math "-".
                if (token.Type == "operator-infix" && (token.Value == "-" || token.Value == "+"))
                {
                    if (previous != null && EndsOperand(previous))
                    {
                        token.Subtype = "math";
                    }
                    else if (token.Value == "-")
                    {
                        token.Type = "operator-prefix";
                    }
                    else
                    {
                        continue;
                    }
                }
                else if (token.Type == "operator-infix" && token.Subtype == "")
                {
                    token.Subtype = "<>=".IndexOf(token.Value[0]) != -1 ? "logical" : token.Value == "&" ? "concatenate" : "math";
                }
                else if (token.Type == "operand" && token.Subtype == "")
                {
                    // Only digits and one decimal point count, with "." whatever the culture.
                    // There is no sign, exponent or thousands separator: "2.5" is a number, "1E3"
                    // a range.
                    if (decimal.TryParse(token.Value, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _))
                    {
                        token.Subtype = "number";
                    }
                    else if (token.Value.ToUpperInvariant() == "TRUE" || token.Value.ToUpperInvariant() == "FALSE")
                    {
                        token.Subtype = "logical";
                    }
                    else
                    {
                        token.Subtype = "range";
                    }
                }
                result.Add(token);
            }

            // Runs after prefix "+" has been dropped, so the checks see only kept tokens.
            for (var i = 0; i < result.Count; i++)
            {
                // An infix has no left operand when it comes first, or after "(", ",", another
                // operator or a prefix "-".
                if (result[i].Type == "operator-infix" && (i == 0 || !EndsOperand(result[i - 1])))
                {
                    throw new ParserException("Missing operand before " + result[i].Value, result[i]);
                }
                if (result[i].Type == "operator-infix" || result[i].Type == "operator-prefix")
                {
                    var next = i + 1 < result.Count ? result[i + 1] : null;
                    // The right side must be an operand, a prefix "-" or an opening function or
                    // subexpression. So "2*)" and a trailing "2*" both fail.
                    if (next == null || !(next.Type == "operand" || next.Type == "operator-prefix" || next.Subtype == "start"))
                    {
                        throw new ParserException("Missing operand after " + result[i].Value, result[i]);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// True for a token that an infix operator may follow: an operand, a postfix "%" or a
        /// closing ")".
        /// </summary>
        private static bool EndsOperand(F_token token)
        {
            return token.Type == "operand" || token.Type == "operator-postfix" || token.Subtype == "stop";
        }

        private static F_token NewToken(string value, string type, string subtype, int position, string formula)
        {
            return new F_token { Value = value, Type = type, Subtype = subtype, Position = position, Formula = formula };
        }
    }
}
