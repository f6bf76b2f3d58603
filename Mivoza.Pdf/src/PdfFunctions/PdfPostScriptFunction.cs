/*
 * Evaluates a PDF Type 4 calculator function by parsing its decoded code stream into a tree of
 * FunctionPiece objects and interpreting that tree against a ValueStack. Calculate clamps the
 * inputs to Domain and pushes them, then calls SplitControl, which parses once and caches the tree
 * in pieces. It then runs Execute and pops the results, clamped to Range. A brace-delimited
 * procedure becomes a Function piece whose children end in a return operator; Execute steps past
 * such pieces and runs them only when the following if or ifelse operator selects them. The stack
 * tags each entry as number or boolean so the logical operators can pick a boolean or bitwise
 * form.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.PdfFunctions
{
    /// <summary>
    /// Represents PDF function type 4 based on PostScript (RPN) code.
    /// </summary>
    public class PdfPostScriptFunction : PdfFunction
    {
        #region Private members

        /// <summary>
        /// Operator names the parser accepts. An Operator piece stores the position of its name in
        /// this table, and Execute maps that position back to the name to choose its case. A
        /// keyword missing from the table stops parsing.
        /// </summary>
        internal static string[] variableCache = {
            "abs", "add", "and", "atan", "bitshift", "ceiling", "copy", "cos", "cvi", "cvr", "div", "dup",
            "eq", "exch", "exp", "false", "floor", "ge", "gt", "idiv", "index", "le", "ln", "log", "lt",
            "mod", "mul", "ne", "neg", "not", "or", "pop", "roll", "round", "sin", "sqrt", "sub",
            "true", "truncate", "xor", "if", "ifelse", "return"
        };

        // This function split PostScript code to vectors of operators and values.
        internal void SplitControl()
        {
            // Parsing happens only while pieces is null, so the first call fixes the program.
            // Later calls from Calculate reuse the cached tree.
            if (pieces is null)
            {
                pieces = new List<FunctionPiece>();
                // Receives the bytes of each token; the parser reads only the slice whose length
                // ReadToken returns.
                byte[]? buffer = new byte[64];
                // The decoded stream content is tokenized, so CosDictionary must be a PdfCosStream
                // here. With any other type the as-cast yields null and the member access that
                // follows throws.
                PdfTokenizer? reader = new PdfTokenizer((CosDictionary as PdfCosStream)!.DecodedStream);
                // Parse fills pieces in place and stops at the first token it cannot handle;
                // pieces added up to that point remain in the list.
                Parse(pieces, reader, buffer);

                // Code wrapped in a single pair of braces parses into one Function piece.
                // Unwrapping it lets Execute run the body directly, and the body's trailing return
                // operator ends the run. Without this step Execute would pass over the lone
                // Function piece and leave the stack untouched.
                if (pieces.Count == 1)
                {
                    if (pieces[0].Kind == PieceKind.Function)
                    {
                        pieces = pieces[0].Pieces;
                    }
                }
            }
        }

        /// <summary>
        /// Parsed program, null until SplitControl runs. The public constructors leave it null, so
        /// the first Calculate builds it.
        /// </summary>
        private List<FunctionPiece> pieces;

        /// <summary>
        /// Says how a FunctionPiece's Number is read: the value itself for Value, a position in
        /// variableCache for Operator, and 0 or 1 for Boolean. A Function piece carries its body in
        /// Pieces instead.
        /// </summary>
        enum PieceKind
        {
            Boolean, // boolean value
            Value, // calls operator push a value
            Operator, // calls operator
            Function // calls another (nested) PostScript function.
        }

        #region Nested Classes

        /// <summary>
        /// One parsed element of the program. The child list exists only when the piece is built
        /// through the two-argument constructor with Kind set to Function. A piece made by the
        /// default constructor keeps a null Pieces even if its Kind is changed later.
        /// </summary>
        private class FunctionPiece
        {
            /// <summary>
            /// Parse builds its return operator pieces with this constructor and then sets Kind and
            /// Number.
            /// </summary>
            internal FunctionPiece()
            {
                // default constructor.
            }

            internal FunctionPiece(PieceKind kind, double number)
            {
                this.kind = kind;

                // Only Function pieces get a child list, which Parse then fills by recursion.
                if (this.kind == PieceKind.Function)
                {
                    pieces = new List<FunctionPiece>();
                }

                this.number = number;
            }

            internal PieceKind Kind
            {
                get { return kind; }
                set { kind = value; }
            }

            internal double Number
            {
                get { return number; }
                set { number = value; }
            }

            internal List<FunctionPiece> Pieces
            {
                get { return pieces; }
            }

            private PieceKind kind;
            private double number;
            private List<FunctionPiece> pieces;

            /// <summary>
            /// Builds a readable label for the piece: the operator name looked up through number,
            /// the value followed by "push", True or False, or the child count for a block.
            /// Example: a Value piece holding 0.5 gives "0.5 push"; string.Format uses the current
            /// culture for the number text.
            /// </summary>
            public virtual string GetDescription()
            {
                string str = "";

                switch (kind)
                {
                    case PieceKind.Operator:
                        str = variableCache[(int)number];
                        break;
                    case PieceKind.Value:
                        str = string.Format("{0} push", number);
                        break;
                    case PieceKind.Boolean:
                        // Any nonzero number formats as True, and zero formats as False.
                        str = string.Format("{0}", number == 0 ? false : true);
                        break;
                    case PieceKind.Function:
                        str = string.Format("Block: {0} calls", pieces.Count);
                        break;
                    default:
                        str = string.Format("{0}:{1}", kind, number);
                        break;
                }

                return str;
            }
        }

        /// <summary>
        /// Operand stack for Execute, kept as two parallel lists. values holds every entry as a
        /// double, and kinds tags each entry 1 for a number or 0 for a boolean, so true is stored
        /// as 1. count mirrors the length of both lists, and each method keeps the three in step.
        /// Underflow never throws: popping an empty stack yields 0 or false, and Index and Copy do
        /// nothing beyond removing their count operand.
        /// </summary>
        private class ValueStack
        {
            #region Internal members

            internal ValueStack()
            {
                values = new List<double>();
                kinds = new List<byte>();
                count = 0;
            }

            internal void Push(double value)
            {
                values.Add(value);
                kinds.Add(1); // push a value.
                count++;
            }

            internal void PushBool(bool value)
            {
                // Booleans are stored as 1 or 0 with tag 0, so numeric operators can still consume
                // them as numbers.
                values.Add(value == true ? 1 : 0);
                kinds.Add(0); // store a bool value.
                count++;
            }

            internal double Pop()
            {
                // An empty stack yields 0 rather than an error, so an operator given too few
                // operands works on zeros. Example: a lone 3 followed by sub computes 0 - 3 = -3.
                if (count <= 0)
                {
                    return 0;
                }

                double value = values[count - 1];
                values.RemoveAt(count - 1);
                kinds.RemoveAt(count - 1);
                count--;
                return value;
            }

            internal void Duplicate()
            {
                if (count <= 0)
                {
                    return;
                }

                // Copies the top entry together with its tag, so dup on a boolean yields two
                // booleans.
                values.Add(values[count - 1]);
                kinds.Add(kinds[count - 1]);
                count++;
            }

            internal void Exchange()
            {
                if (count <= 1)
                {
                    return;
                }

                // Swaps both the value and its tag, so a boolean stays a boolean after exch.
                double v1 = values[count - 1];
                double v2 = values[count - 2];
                values[count - 1] = v2;
                values[count - 2] = v1;
                byte b1 = kinds[count - 1];
                byte b2 = kinds[count - 2];
                kinds[count - 1] = b2;
                kinds[count - 2] = b1;
            }

            /// <summary>
            /// Pops n and pushes a copy of the entry n places below the new top, where 0 means the
            /// top itself. Example: for a b c with 2 on top, count becomes 3 after the pop and
            /// values[3 - 2 - 1] is a, which gives a b c a.
            /// </summary>
            internal void Index()
            {
                int n = (int)Pop();

                // With an n out of range, the stack keeps its entries and only n is removed.
                if (n < 0 || n >= count)
                {
                    return;
                }

                values.Add(values[count - n - 1]);
                kinds.Add(kinds[count - n - 1]);
                count++;
            }

            /// <summary>
            /// Pops n and appends copies of the top n entries in their original order: a b c 2 copy
            /// gives a b c b c. start is fixed before the loop, so the copies read only original
            /// entries; values.Count equals count at that point.
            /// </summary>
            internal void Copy()
            {
                int n = (int)Pop();

                // A zero or negative n, or an n larger than the stack, removes only n itself.
                if (n <= 0 || n > count)
                {
                    return;
                }

                int start = values.Count - n;

                for (int i = 0; i < n; i++)
                {
                    values.Add(values[start + i]);
                    kinds.Add(kinds[start + i]);
                    count++;
                }
            }

            /// <summary>
            /// Any positive value counts as true, so a number on top is also accepted. Zero,
            /// negatives and an empty stack give false.
            /// </summary>
            internal bool PopBool()
            {
                if (count <= 0)
                {
                    return false;
                }

                double value = values[count - 1];
                values.RemoveAt(count - 1);
                kinds.RemoveAt(count - 1);
                count--;
                return value > 0 ? true : false;
            }

            /// <summary>
            /// Reports whether the top entry was pushed as a boolean. Only the top entry is
            /// checked, and the logical operators use the answer to choose between their boolean
            /// and bitwise forms.
            /// </summary>
            internal bool IsBool
            {
                get
                {
                    if (count <= 0)
                    {
                        return false;
                    }

                    return kinds[count - 1] == 0 ? true : false; // is a bool value?
                }
            }

            /// <summary>
            /// Rotates the top n entries j places toward the top and moves each tag with its value.
            /// Example: for a b c with n = 3 and j = 1, one pass saves c, shifts b and a up one
            /// slot, and writes c at count - n, which gives c a b.
            /// </summary>
            internal void Roll(int n, int j)
            {
                if (n == 0)
                {
                    return;
                }

                // An n larger than the stack is cut down to the stack size, and a zero or negative
                // n leaves the stack untouched.
                if (n > values.Count)
                {
                    n = values.Count;
                }

                if (n <= 0)
                {
                    return;
                }

                // j is reduced into 0..n-1, so at most n - 1 single-step passes run. A negative j
                // becomes the equal upward count: with n = 3 and j = -1, -j % n is 1 and j becomes
                // 3 - 1 = 2. Two upward steps on a b c then give b c a, the same as one step down.
                if (j >= 0)
                {
                    j %= n;
                }
                else
                {
                    j = -j % n;
                    if (j != 0)
                    {
                        j = n - j;
                    }
                }

                // Each pass moves the top entry to the bottom of the n-entry window, so the work
                // is j times n moves.
                for (int i = 0; i < j; i++)
                {
                    double value = values[count - 1];
                    byte kind = kinds[count - 1];

                    for (int k = count - 1; k > count - n; k--)
                    {
                        values[k] = values[k - 1];
                        kinds[k] = kinds[k - 1];
                    }

                    values[count - n] = value;
                    kinds[count - n] = kind;
                }
            }

            #endregion

            #region Private members

            private List<double> values;
            private List<byte> kinds;
            private int count;

            #endregion
        }

        #endregion

        /// <summary>
        /// Reads tokens into list until the input ends, a token is not understood, or a closing
        /// brace ends the current procedure. Numbers become Value pieces, and keywords found in
        /// variableCache become Operator pieces. An opening brace adds a Function piece whose body
        /// a recursive call fills using the same reader and buffer. Returns true only when a
        /// closing brace ended the list; every other way of stopping gives false.
        /// </summary>
        private bool Parse(List<FunctionPiece> list, PdfTokenizer reader, byte[] buffer)
        {
            bool flag = true;
            int length = 0;
            PdfObjectTokenType token = PdfObjectTokenType.Null;
            FunctionPiece piece = null;

            while (flag)
            {
                // ReadToken fills buffer with the token's bytes and returns their length. A
                // negative length is treated as the end of reading.
                length = reader.ReadToken(buffer, out token);

                if (length < 0)
                {
                    flag = false;
                    break;
                }

                // PostScript operator.
                switch (token)
                {
                    case PdfObjectTokenType.EndOfFile:
                        flag = false;
                        break;

                    case PdfObjectTokenType.Integer:
                    case PdfObjectTokenType.Real:
                        // PostScript constant.
                        double value = PdfValueConverter.ParseNumber(buffer, 0, length);
                        // push a value.
                        piece = new FunctionPiece(PieceKind.Value, value);
                        // The number is parsed from the token bytes and stored as a Value piece
                        // that pushes it when executed.
                        list.Add(piece);
                        break;

                    case PdfObjectTokenType.ProcedureStart:
                        // nested PostScript function.
                        piece = new FunctionPiece(PieceKind.Function, 0);
                        list.Add(piece);//function
                        // The recursive call consumes tokens up to the matching closing brace.
                        // This loop then continues with the token after that brace.
                        Parse(piece.Pieces, reader, buffer);
                        break;

                    // A closing brace appends a return operator, so Execute leaves the nested list
                    // there, and then control goes back to the call that opened the procedure. At
                    // top level a closing brace ends parsing the same way.
                    case PdfObjectTokenType.ProcedureEnd:
                        // end of nested function.
                        piece = new FunctionPiece();
                        piece.Kind = PieceKind.Operator;
                        piece.Number = Array.IndexOf(variableCache, "return");
                        list.Add(piece); // add a return operator to list.
                        return true;

                    case PdfObjectTokenType.OtherKeyword:
                        // The string DisconnectServer returns for the token bytes is matched
                        // exactly against variableCache. The matching position becomes the
                        // operator's Number.
                        string? opreratorName = (WinAnsiEncoding.DeployMenuItem.DisconnectServer(buffer, 0, length));
                        int opIndex = Array.IndexOf<string>(variableCache, opreratorName);

                        // An unknown keyword stops parsing, and the pieces already added stay in
                        // the list.
                        if (opIndex < 0)
                        {
                            flag = false;
                        }
                        else
                        {
                            piece = new FunctionPiece(PieceKind.Operator, opIndex);
                            list.Add(piece);
                        }

                        break;

                    // Any other token type also stops parsing.
                    default:
                        flag = false;
                        break;
                }
            }

            return flag;
        }

        private bool Parse(PdfTokenizer reader, byte[] buffer)
        {
            bool flag = true;
            int length = 0;
            PdfObjectTokenType token = PdfObjectTokenType.Null;
            FunctionPiece piece = null;
            int noRedButDarkIndex = -1, mustBeIfPieceIndex = -1, noRedButAlsoDarkIndex = -1;

            while (flag)
            {
                length = reader.ReadToken(buffer, out token);

                if (length < 0)
                {
                    flag = false;
                    break;
                }

                // PostScript operator.
                switch (token)
                {
                    case PdfObjectTokenType.EndOfFile:
                        flag = false;
                        break;

                    case PdfObjectTokenType.Integer:
                    case PdfObjectTokenType.Real:
                        // PostScript constant.
                        double value = PdfValueConverter.ParseNumber(buffer, 0, length);
                        // push a value.
                        piece = new FunctionPiece(PieceKind.Value, value);
                        this.pieces.Add(piece);
                        break;

                    case PdfObjectTokenType.ProcedureStart:
                        // nested PostScript function.
                        noRedButDarkIndex = this.pieces.Count;
                        this.pieces.Add(new FunctionPiece());
                        this.pieces.Add(new FunctionPiece());
                        this.pieces.Add(new FunctionPiece());
                        this.pieces.Add(new FunctionPiece());
                        noRedButAlsoDarkIndex = this.pieces.Count;
                        flag = Parse(reader, buffer);

                        if (flag)
                        {
                            length = reader.ReadToken(buffer, out token);

                            if (length < 0)
                            {
                                flag = false;
                                break;
                            }

                            if (token == PdfObjectTokenType.ProcedureStart)
                            {
                                mustBeIfPieceIndex = this.pieces.Count;
                                flag = Parse(reader, buffer);

                                if (!flag)
                                {
                                    break;
                                }

                                length = reader.ReadToken(buffer, out token);

                                if (length < 0)
                                {
                                    flag = false;
                                    break;
                                }
                            }

                            if (token == PdfObjectTokenType.OtherKeyword)
                            {
                                string? opreratorName = (WinAnsiEncoding.DeployMenuItem.DisconnectServer(buffer, 0, length));

                                if (opreratorName == "if") // if operator?
                                {
                                    if (mustBeIfPieceIndex >= 0)
                                    {
                                        flag = false;
                                    }
                                    else
                                    {
                                        this.pieces[noRedButDarkIndex].Kind = PieceKind.Operator; // call operator.
                                        this.pieces[noRedButDarkIndex].Number = Array.IndexOf<string>(variableCache, "if"); // operator 'if'.

                                        this.pieces[noRedButDarkIndex + 2].Kind = PieceKind.Function; // call nested PostScript function.
                                        this.pieces[noRedButDarkIndex + 2].Number = noRedButAlsoDarkIndex;

                                        this.pieces[noRedButDarkIndex + 3].Kind = PieceKind.Function; // call nested PostScript function.
                                        this.pieces[noRedButDarkIndex + 3].Number = this.pieces.Count;
                                    }
                                }
                                else if (opreratorName == "ifelse") // ifelse?
                                {
                                    if (mustBeIfPieceIndex < 0)
                                    {
                                        flag = false;
                                    }
                                    else
                                    {
                                        this.pieces[noRedButDarkIndex].Kind = PieceKind.Operator; // call operator.
                                        this.pieces[noRedButDarkIndex].Number = Array.IndexOf<string>(variableCache, "ifelse"); // operator 'ifelse'.

                                        this.pieces[noRedButDarkIndex + 1].Kind = PieceKind.Function; // call nested PostScript function.
                                        this.pieces[noRedButDarkIndex + 1].Number = mustBeIfPieceIndex;

                                        this.pieces[noRedButDarkIndex + 2].Kind = PieceKind.Function; // call nested PostScript function.
                                        this.pieces[noRedButDarkIndex + 2].Number = noRedButAlsoDarkIndex;

                                        this.pieces[noRedButDarkIndex + 3].Kind = PieceKind.Function; // call nested PostScript function.
                                        this.pieces[noRedButDarkIndex + 3].Number = this.pieces.Count;
                                    }
                                }
                                else
                                {
                                    flag = false;
                                }
                            }
                            else
                            {
                                flag = false;
                            }
                        }

                        break;

                    case PdfObjectTokenType.ProcedureEnd: // end of nested function
                        piece = new FunctionPiece();
                        piece.Kind = PieceKind.Operator;
                        piece.Number = Array.IndexOf(variableCache, "return");
                        this.pieces.Add(piece); // add return operator to list.
                        return true;

                    case PdfObjectTokenType.OtherKeyword:
                        string? opreratorName2 = (WinAnsiEncoding.DeployMenuItem.DisconnectServer(buffer, 0, length));
                        int opIndex = Array.IndexOf<string>(variableCache, opreratorName2);

                        if (opIndex < 0)
                        {
                            flag = false;
                        }
                        else
                        {
                            piece = new FunctionPiece(PieceKind.Operator, opIndex);
                            this.pieces.Add(piece);
                        }

                        break;

                    default:
                        flag = false;
                        break;
                }
            }

            return flag;
        }

        #endregion

        #region Public members

        /// <summary>
        /// PostScript code of function.
        /// </summary>
        public byte[]? PostScript
        {
            get
            {
                // Returns the stream's Stream bytes, whereas parsing reads DecodedStream.
                return (CosDictionary as PdfCosStream)!.Stream;
            }

            set
            {
                // Null is rejected with ArgumentNullException. Assigning does not clear pieces, so
                // a program that is already parsed keeps being used by Calculate.
                if (value == null)
                {
                    throw new ArgumentNullException("Stream", "Stream cannot be null.");
                }

                (CosDictionary as PdfCosStream)!.Stream = value;
            }
        }

        /// <summary>
        /// Creates PdfPostScriptFunction.
        /// </summary>
        internal PdfPostScriptFunction(PdfCosDictionary? dictionary)
            : base(dictionary)
        {
            // Parses immediately, so the dictionary must be a PdfCosStream whose decoded content
            // holds the code.
            SplitControl();
        }

        /// <summary>
        /// Creates PdfPostScriptFunction.
        /// </summary>
        public PdfPostScriptFunction() : base(new PdfCosStream())
        {
            // FunctionType 4 marks the dictionary as a calculator function. pieces stays null
            // until Calculate starts parsing.
            CosDictionary[Mivoza.Pdf.Core.PdfNames.FunctionType] = new PdfCosNumber(4d);
        }

        /// <summary>
        /// Creates PdfPostScriptFunction with specified PostScript code.
        /// </summary>
        /// <param name="postScript">PostScript code.</param>
        public PdfPostScriptFunction(byte[]? postScript) : this()
        {
            // Goes through the PostScript setter, so null code throws ArgumentNullException.
            // this() has already set FunctionType, and it is written again here with the same
            // value.
            PostScript = postScript;
            CosDictionary[Mivoza.Pdf.Core.PdfNames.FunctionType] = new PdfCosNumber(4d);
        }

        #region Function methods

        /// <summary>
        /// Calculates output values for given input values.
        /// </summary>
        /// <param name="input">Input values.</param>
        /// <returns>Output values.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override double[]? Calculate(double[]? input)
        {
            ValueStack? stack = new ValueStack();
            // InputDimension and OutputConstraint give how many values are pushed and popped.
            // input must hold at least InputDimension entries, and Domain and Range hold a min/max
            // pair for each input and each output at positions 2i and 2i + 1.
            int inLength = InputDimension, outLength = OutputConstraint;
            double[]? output = new double[outLength];
            double[]? domain = Domain!, range = Range!;

            // Push input variables on value.
            for (int i = 0; i < inLength; i++)
            {
                // Check input values.
                double v = input![i] > domain[2 * i + 1] ? domain[2 * i + 1] : (input[i] < domain[2 * i] ? domain[2 * i] : input[i]);
                // Each input has been clamped into its Domain pair before the push: with domain 0
                // 1, an input of 1.5 becomes 1 and -0.2 becomes 0. Inputs are pushed in order, so
                // the first input ends up deepest on the stack.
                stack.Push(v);
            }

            // Execute function.
            SplitControl();
            // SplitControl runs on every evaluation but parses only the first time. The whole
            // program then runs on this fresh stack.
            Execute(pieces, stack);

            // Pop output variables from values.
            for (int i = outLength - 1; i >= 0; i--)
            {
                // Outputs are popped from last to first, so the top of the stack becomes the last
                // output. Example: a stack ending 0.2 0.7 with two outputs gives output[1] = 0.7
                // and output[0] = 0.2. Missing results pop as 0, booleans pop as 1 or 0, and extra
                // entries lower down are left unread.
                double v = stack.Pop();
                // Check output value.
                output[i] = v > range[2 * i + 1] ? range[2 * i + 1] : (v < range[2 * i] ? range[2 * i] : v);
            }

            // A NaN result, such as sqrt of a negative number, fails both Range comparisons and is
            // returned without clamping.
            return output;
        }

        #endregion

        #endregion

        /// <summary>
        /// Interprets one list of pieces against the shared stack. Value pieces are pushed and
        /// Operator pieces run by name. Function and Boolean pieces are stepped past, because a
        /// procedure body runs only when the if or ifelse right after it selects it. Nested bodies
        /// run through recursive calls on the same stack, and a return ends only the call for the
        /// list that holds it.
        /// </summary>
        private void Execute(List<FunctionPiece> list, ValueStack stack)
        {
            int value, operand;
            double v1, v2;
            bool b1, b2;

            for (int i = 0; i < list.Count; i++)
            {
                PieceKind operatorType = list[i].Kind;

                switch (operatorType)
                {
                    case PieceKind.Value: // push value to values.
                        stack.Push(list[i].Number);
                        break;
                    case PieceKind.Operator: // execute operator.
                        // Number holds the operator's position in variableCache, so casting it to
                        // int recovers the name that the switch dispatches on.
                        string? op = variableCache[(int)list[i].Number];
                        switch (op)
                        {
                            #region Arithmetic operators

                            // Absolute value
                            // num1 abs num2
                            case "abs":
                                stack.Push(Math.Abs(stack.Pop()));
                                break;

                            // Add
                            // num1 num2 add sum
                            case "add":
                                v1 = stack.Pop();
                                v2 = stack.Pop();
                                stack.Push(v1 + v2);
                                break;

                            // Logical and
                            // bool1 bool2 and bool3
                            // int1 int2 and int3
                            case "and":
                                // Only the top entry's tag decides the form. The second operand is
                                // read with PopBool, so a positive number below a boolean counts
                                // as true. In the integer form both operands are cast to int,
                                // which drops fractions: 6.9 3 and gives 6 & 3 = 2.
                                if (stack.IsBool)
                                {
                                    b1 = stack.PopBool();
                                    b2 = stack.PopBool();
                                    stack.PushBool(b1 & b2);
                                }
                                else
                                {
                                    operand = (int)stack.Pop();
                                    value = (int)stack.Pop();
                                    stack.Push(operand & value);
                                }
                                break;

                            // Arctangent
                            // num den atan angle
                            case "atan":
                                // The numerator is below the denominator, so the denominator pops
                                // first. The angle is given in degrees and moved into [0, 360): 1
                                // -1 atan gives 135, and -1 0 atan gives -90 + 360 = 270.
                                v2 = stack.Pop();
                                v1 = stack.Pop();
                                v1 = Math.Atan2(v1, v2) * 180.0 / Math.PI;
                                if (v1 < 0.0)
                                {
                                    v1 += 360.0;
                                }
                                stack.Push(v1);
                                break;

                            // Shift bits
                            // int1 shift bitshift int2
                            case "bitshift":
                                // A positive shift moves a signed int left, and C# uses only the
                                // low five bits of the count, so 1 33 bitshift gives 2. A negative
                                // shift moves the value right as an unsigned int and fills with
                                // zeros: -8 -1 bitshift gives 2147483644.
                                operand = (int)stack.Pop();
                                value = (int)stack.Pop();
                                if (operand > 0)
                                {
                                    stack.Push(value << operand);
                                }
                                else if (operand < 0)
                                {
                                    stack.Push(((uint)value) >> (-operand));
                                }
                                else
                                {
                                    stack.Push(value);
                                }
                                break;
                            // Ceiling
                            // num1 ceiling num2
                            case "ceiling":
                                v1 = stack.Pop();
                                stack.Push(Math.Ceiling(v1));
                                break;

                            // Copy
                            // any1 ... anyn n copy any1 ... anyn any1 ... anyn
                            case "copy":
                                stack.Copy();
                                break;

                            // Cos
                            // angle cos real
                            case "cos":
                                // Angles are in degrees: 60 cos gives 0.5 up to rounding.
                                v1 = stack.Pop();
                                stack.Push(Math.Cos(v1 * Math.PI / 180.0));
                                break;

                            // Convert to integer
                            // num_| str cvi int
                            case "cvi":
                                // The cast to int truncates toward zero, so -2.7 becomes -2. The
                                // push tags the result as a number, so cvi also turns a boolean
                                // into 1 or 0.
                                stack.Push((int)stack.Pop());
                                break;

                            // Convert to real
                            // num_| str cvr real
                            case "cvr":
                                // Popping and pushing keeps the value but retags it as a number,
                                // so a boolean becomes 1 or 0 for a later and, or, xor or not.
                                stack.Push(stack.Pop());
                                break;

                            // Divide
                            // num1 num2 div quotient
                            case "div":
                                // This is real division, so a zero divisor gives infinity or NaN
                                // instead of an exception: 1 0 div pushes positive infinity.
                                v2 = stack.Pop();
                                v1 = stack.Pop();
                                stack.Push(v1 / v2);
                                break;

                            // Duplicate
                            // any dup any any
                            case "dup":
                                stack.Duplicate();
                                break;

                            // Equal
                            // any1 any2 eq bool
                            case "eq":
                                // Comparisons work on the stored doubles, so true 1 eq holds. The
                                // result is pushed tagged as a boolean.
                                v2 = stack.Pop();
                                v1 = stack.Pop();
                                stack.PushBool(v1 == v2);
                                break;

                            // Exchange
                            // any1 any2 exch any2 any1
                            case "exch":
                                stack.Exchange();
                                break;

                            // Exponential
                            // base exponent exp real
                            case "exp":
                                // The exponent is on top and pops first: 2 3 exp computes
                                // Math.Pow(2, 3) = 8.
                                v1 = stack.Pop();
                                v2 = stack.Pop();
                                stack.Push(Math.Pow(v2, v1));
                                break;

                            // false boolean
                            case "false":
                                stack.PushBool(false);
                                break;

                            // Floor
                            // num1 floor num2
                            case "floor":
                                v1 = stack.Pop();
                                stack.Push(Math.Floor(v1));
                                break;

                            // Greater or equal
                            // num1 num2 ge bool
                            case "ge":
                                v2 = stack.Pop();
                                v1 = stack.Pop();
                                stack.PushBool(v1 >= v2);
                                break;

                            // Greater than
                            // num1 num2 gt bool
                            case "gt":
                                v2 = stack.Pop();
                                v1 = stack.Pop();
                                stack.PushBool(v1 > v2);
                                break;

                            // Integer divide
                            // int1 int2 idiv quotient
                            case "idiv":
                                // Both operands are truncated to int first, and the quotient
                                // truncates toward zero: 7.9 2 idiv gives 3, and -7 2 idiv gives
                                // -3. A divisor that truncates to 0 makes C# integer division
                                // throw DivideByZeroException.
                                operand = (int)stack.Pop();
                                value = (int)stack.Pop();
                                stack.Push(value / operand);
                                break;

                            // Index
                            // anyn  an–1  …  a0  n  indexanyn  an–1  …  a0  anyn
                            case "index":
                                stack.Index();
                                break;

                            // Less than or equal
                            // any1 any2 le bool
                            case "le":
                                v2 = stack.Pop();
                                v1 = stack.Pop();
                                stack.PushBool(v1 <= v2);
                                break;

                            // Natural logarithm
                            // num ln real
                            case "ln":
                                // Math.Log gives negative infinity for 0 and NaN for a negative
                                // number; log behaves the same way in base 10.
                                v1 = stack.Pop();
                                stack.Push(Math.Log(v1));
                                break;

                            // Common logarithm
                            // num log real
                            case "log":
                                v1 = stack.Pop();
                                stack.Push(Math.Log10(v1));
                                break;

                            // Less than
                            // any1 any2 lt bool
                            case "lt":
                                v2 = stack.Pop();
                                v1 = stack.Pop();
                                stack.PushBool(v1 < v2);
                                break;

                            // Modulo
                            // int1 int2 mod remainder
                            case "mod":
                                // The remainder takes the sign of the dividend: -7 3 mod gives -1,
                                // and 7 -3 mod gives 1. A divisor of 0 throws
                                // DivideByZeroException.
                                operand = (int)stack.Pop();
                                value = (int)stack.Pop();
                                stack.Push(value % operand);
                                break;

                            // Multiply
                            // num1 num2 mul product
                            case "mul":
                                v2 = stack.Pop();
                                v1 = stack.Pop();
                                stack.Push(v1 * v2);
                                break;

                            // Not equal
                            // any1 any2 ne bool
                            case "ne":
                                v2 = stack.Pop();
                                v1 = stack.Pop();
                                stack.PushBool(v1 != v2);
                                break;

                            // Negate
                            // num1 neg num2
                            case "neg":
                                v1 = stack.Pop();
                                stack.Push(-v1);
                                break;

                            // Logical not
                            // bool1not bool2
                            // int1not int2
                            case "not":
                                // A boolean on top is negated. A number is truncated to int and
                                // complemented bitwise, so 5 not gives -6.
                                if (stack.IsBool)
                                {
                                    b1 = stack.PopBool();
                                    stack.PushBool(!b1);
                                }
                                else
                                {
                                    operand = (int)stack.Pop();
                                    stack.Push(~operand);
                                }
                                break;

                            // Logical or
                            // bool1 bool2 or bool3
                            // int1 int2 or int3
                            case "or":
                                // Same dispatch as and: 5 3 or gives 7, and true false or gives
                                // true.
                                if (stack.IsBool)
                                {
                                    b1 = stack.PopBool();
                                    b2 = stack.PopBool();
                                    stack.PushBool(b1 | b2);
                                }
                                else
                                {
                                    operand = (int)stack.Pop();
                                    value = (int)stack.Pop();
                                    stack.Push(operand | value);
                                }
                                break;

                            // Pop
                            // any pop -
                            case "pop":
                                stack.Pop();
                                break;

                            // Roll
                            // any1 … anyn j roll anyj+1 … anyn any1 … anyj
                            case "roll":
                                // j is on top and pops before n, so a b c 3 1 roll passes n = 3
                                // and j = 1 and gives c a b.
                                operand = (int)stack.Pop();
                                value = (int)stack.Pop();
                                stack.Roll(value, operand);
                                break;

                            // Round
                            // num1 round num2
                            case "round":
                                // Math.Round without a mode rounds halves to the even neighbour:
                                // 2.5 gives 2, and 3.5 gives 4.
                                v1 = stack.Pop();
                                stack.Push(Math.Round(v1));
                                break;

                            // Sin
                            // angle sin real
                            case "sin":
                                v1 = stack.Pop();
                                stack.Push(Math.Sin(v1 * Math.PI / 180.0));
                                break;

                            // Sqrt
                            // num sqrt real
                            case "sqrt":
                                // A negative argument yields NaN.
                                v1 = stack.Pop();
                                stack.Push(Math.Sqrt(v1));
                                break;

                            // Subtract
                            // num1 num2 sub difference
                            case "sub":
                                v2 = stack.Pop();
                                v1 = stack.Pop();
                                stack.Push(v1 - v2);
                                break;

                            // true-boolean
                            case "true":
                                stack.PushBool(true);
                                break;

                            // Convert to integer the Truncate
                            // num1 truncate num2
                            case "truncate":
                                // The int cast drops the fraction toward zero, so -2.7 gives -2,
                                // and the result is tagged as a number.
                                v1 = stack.Pop();
                                stack.Push((int)(v1));
                                break;

                            // Logical xor
                            // bool1 bool2 xor bool3
                            // int1 int2 xor int3
                            case "xor":
                                // Same dispatch as and: 5 3 xor gives 6, and true true xor gives
                                // false.
                                if (stack.IsBool)
                                {
                                    b1 = stack.PopBool();
                                    b2 = stack.PopBool();
                                    stack.PushBool(b1 ^ b2);
                                }
                                else
                                {
                                    operand = (int)stack.Pop();
                                    value = (int)stack.Pop();
                                    stack.Push(operand ^ value);
                                }
                                break;

                            // If
                            // bool { proc } if -
                            case "if":
                                // The procedure was stepped past as a Function piece, so the
                                // boolean pushed before it is now on top. Parse places that piece
                                // directly before the if operator, hence list[i - 1]. Example: x 0
                                // lt { neg } if negates x only when x is below zero.
                                b1 = stack.PopBool();
                                if (b1)
                                {
                                    Execute(list[i - 1].Pieces, stack); // execute nested function.
                                }
                                break;

                            // If-else
                            // bool { proc1 } { proc2 } ifelse -
                            case "ifelse":
                                // The two procedures are the two pieces just before the operator:
                                // list[i - 2] runs for true and list[i - 1] for false. Example:
                                // 0.3 0.5 gt {1} {0} ifelse leaves 0.
                                b1 = stack.PopBool();
                                if (b1)
                                {
                                    Execute(list[i - 2].Pieces, stack); // execute nested function.
                                }
                                else
                                {
                                    Execute(list[i - 1].Pieces, stack); // execute nested function.
                                }
                                break;
                            #endregion

                            // End of the function.
                            case "return":
                            // A return ends this list only; when it closes a nested body, control
                            // goes back to the if or ifelse case in the caller's loop. The default
                            // case stops the same way.
                            default:
                                return;
                        }
                        // Reached after every operator except return, so the loop goes on with the
                        // next piece.
                        break;
                }
            }
        }
    }
}
