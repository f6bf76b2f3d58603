/*
 * Exercises the formula engine end to end. CalculationEngine.ExecuteFormula evaluates one formula
 * against a CalculatorContext holding field values, table cells, environment variables and a
 * dialect, and returns the result as text. Other tests load FormulaData into the engine and call
 * RunFormulaList, first over every formula and then only over those reached from an edited field,
 * checking callback order and error collection. Executor and Validator are called directly for raw
 * values, dependency lists, formatting and syntax errors with positions. The last test swaps three
 * operators through a custom dialect so an expression yields a JSON filter tree.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DrabeRia.Calculator;

namespace DrabeRia.Calculator.Tests
{
    public class CalculatorTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so formulas loaded into this
        /// engine by one test are not seen by another.
        /// </summary>
        private readonly CalculationEngine engine = new CalculationEngine();

        // Table "T": column 1 holds names a/b/c, column 2 holds 2/4/9 (keys as 010's CalculationRunner stores them).
        private static CalculatorContext TableContext(IDialect dialect = null)
        {
            var context = new CalculatorContext(dialect);
            context.AddTable(new Table { Name = "T", Columns = new List<Column> { new Column { Name = "Item", SortOrder = 0 }, new Column { Name = "Qty", SortOrder = 1 } } });
            string[] names = { "a", "b", "c" };
            decimal[] numbers = { 2, 4, 9 };
            for (var row = 0; row < 3; row++)
            {
                // Keys are "table column row", both 1-based, so the first pass stores "a" under "T
                // 1 1" and 2 under "T 2 1".
                context.SetData("T 1 " + (row + 1), new CalculationValue(names[row]));
                context.SetData("T 2 " + (row + 1), new CalculationValue(numbers[row]));
            }
            return context;
        }

        [Fact]
        public async Task Arithmetic_follows_precedence_parentheses_and_unary_operators()
        {
            var context = new CalculatorContext();
            context.SetData("Qty", new CalculationValue(3m));

            Assert.Equal("7", await engine.ExecuteFormula(context, "=1+2*3"));
            Assert.Equal("9", await engine.ExecuteFormula(context, "=(1+2)*[Qty]"));
            Assert.Equal("5", await engine.ExecuteFormula(context, "=10-2-3"));
            // 50% is 0.5, times 2 gives 1, and -2 + 1 gives -1, so the percent and the unary minus
            // bind tighter than the binary operators.
            Assert.Equal("-1", await engine.ExecuteFormula(context, "= -2 + 50% * 2"));
            Assert.Equal("120", await engine.ExecuteFormula(context, "=FACT(5)"));
            // Text without a leading "=" comes back as it is.
            Assert.Equal("plain text", await engine.ExecuteFormula(context, "plain text"));
        }

        [Fact]
        public async Task Equal_operators_group_from_the_left_past_a_higher_one()
        {
            var context = new CalculatorContext();

            // Grouping from the left gives (8-4)+1 = 5; grouping the minus and plus from the right
            // would give 8-(4+1) = 3.
            Assert.Equal("5", await engine.ExecuteFormula(context, "=8-2*2+1"));
        }

        [Fact]
        public async Task Number_literals_keep_their_point_under_a_comma_decimal_locale()
        {
            // The culture is captured first and put back in the finally block, so later tests on
            // this thread see the same culture.
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            try
            {
                var context = new CalculatorContext();
                context.SetCalculatorCulture("de-DE");

                // Under de-DE the comma is the decimal separator, yet 1.5 is still read as one and
                // a half, so 1.5*2 gives 3.
                Assert.Equal("3", await engine.ExecuteFormula(context, "=1.5*2"));
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public async Task Minutes_before_seconds_are_read_as_minutes()
        {
            var context = new CalculatorContext();

            // With format "m:ss", "5:30" is 5 minutes 30 seconds; the date value is a fraction of
            // a day, so times 86400 seconds gives 330.
            Assert.Equal("330", await engine.ExecuteFormula(context, "=ROUND(DATEVALUE(\"5:30\", \"m:ss\")*86400, 0)"));
            Assert.Equal("05:30", await engine.ExecuteFormula(context, "=TEXT(330/86400, \"mm:ss\")"));
        }

        [Fact]
        public async Task Text_functions_concatenate_and_unescape_quotes()
        {
            var context = new CalculatorContext();
            context.SetData("Product Name", new CalculationValue("widget"));

            // LEFT takes "wid", UPPER makes "WID", and LEN of "widget" is 6, giving "WID-6".
            Assert.Equal("WID-6", await engine.ExecuteFormula(context, "=UPPER(LEFT([Product Name], 3)) & \"-\" & LEN([Product Name])"));
            // Inside a text literal a doubled quote stands for one quote character.
            Assert.Equal("say \"hi\"", await engine.ExecuteFormula(context, "=CONCATENATE(\"say \", \"\"\"hi\"\"\")"));
        }

        [Fact]
        public async Task Substitute_with_no_such_occurrence_leaves_the_text()
        {
            var context = new CalculatorContext();

            // Instance 1 replaces only the first match; an instance of 0 or a non-numeric instance
            // replaces nothing.
            Assert.Equal("xbcb", await engine.ExecuteFormula(context, "=SUBSTITUTE(\"abcb\", \"a\", \"x\", 1)"));
            Assert.Equal("abcb", await engine.ExecuteFormula(context, "=SUBSTITUTE(\"abcb\", \"b\", \"x\", 0)"));
            Assert.Equal("abcb", await engine.ExecuteFormula(context, "=SUBSTITUTE(\"abcb\", \"b\", \"x\", \"two\")"));
        }

        [Fact]
        public async Task Dates_are_built_and_taken_apart()
        {
            var context = new CalculatorContext();

            Assert.Equal("2024", await engine.ExecuteFormula(context, "=YEAR(DATE(2024, 3, 15))"));
            Assert.Equal("3", await engine.ExecuteFormula(context, "=MONTH(DATE(2024, 3, 15))"));
        }

        [Fact]
        public async Task Logic_functions_choose_branches()
        {
            var context = new CalculatorContext();
            context.SetData("a", new CalculationValue(2m));
            context.SetData("b", new CalculationValue("y"));

            // [a] is 2 so [a]>1 holds, and [b] is "y" so NOT([b]="x") holds, which selects "yes".
            Assert.Equal("yes", await engine.ExecuteFormula(context, "=IF(AND([a]>1, NOT([b]=\"x\")), \"yes\", \"no\")"));
            // Both OR operands are false (2 is below 5 and [b] equals "y"), so "no" is chosen.
            Assert.Equal("no", await engine.ExecuteFormula(context, "=IF(OR([a]>=5, [b]<>\"y\"), \"yes\", \"no\")"));
        }

        [Fact]
        public async Task Lookups_read_table_ranges_by_their_address()
        {
            var context = TableContext();

            // [T]![column][row]:[column][row] addresses cells; "b" is the second entry of column
            // 1, so the second entry of column 2, 4, is returned.
            Assert.Equal("4", await engine.ExecuteFormula(context, "=XLOOKUP(\"b\", [T]![1][1]:[1][3], [T]![2][1]:[2][3])"));
            // With no match XLOOKUP returns its fourth argument.
            Assert.Equal("none", await engine.ExecuteFormula(context, "=XLOOKUP(\"z\", [T]![1][1]:[1][3], [T]![2][1]:[2][3], \"none\")"));
            // The range spans both columns; "c" sits in row 3, and column index 2 of that row
            // holds 9.
            Assert.Equal("9", await engine.ExecuteFormula(context, "=VLOOKUP(\"c\", [T]![1][1]:[2][3], 2)"));
            Assert.Equal("b", await engine.ExecuteFormula(context, "=CHOOSE(2, \"a\", \"b\")"));
        }

        [Fact]
        public async Task Statistics_over_a_range()
        {
            var context = TableContext();
            const string range = "[T]![2][1]:[2][3]";

            // Column 2 holds 2, 4 and 9: the average is 15/3 = 5 and the median is 4.
            Assert.Equal("5", await engine.ExecuteFormula(context, "=AVERAGE(" + range + ")"));
            Assert.Equal("4", await engine.ExecuteFormula(context, "=MEDIAN(" + range + ")"));
            // The text "x" is not counted, leaving the three numbers.
            Assert.Equal("3", await engine.ExecuteFormula(context, "=COUNT(" + range + ", \"x\")"));
            Assert.Equal("9", await engine.ExecuteFormula(context, "=MAX(" + range + ", 1)"));
            Assert.Equal("1", await engine.ExecuteFormula(context, "=MIN(" + range + ", 1)"));
            // Only 4 and 9 satisfy ">3".
            Assert.Equal("2", await engine.ExecuteFormula(context, "=COUNTIF(" + range + ", \">3\")"));
            // ExecRaw returns the value object rather than text, which lets the test see an error
            // value when AVERAGE gets no numbers.
            Assert.IsType<CalculationErrorValue>(await Executor.ExecRaw("=AVERAGE(\"x\")", context));
        }

        [Fact]
        public async Task Template_named_functions_bind_their_arguments()
        {
            var context = new CalculatorContext();
            context.Dialect.AddNamedFunc(new NamedFunction { Name = "Twice", ArgumentNames = new[] { "n" }, Definition = "=[n]*2" });
            context.Dialect.AddNamedFunc(new NamedFunction { Name = "Answer", ArgumentNames = new string[0], Definition = "=40+2" });

            // The lower-case call still finds "Twice", and [n] is bound to 21, giving 42.
            Assert.Equal("42", await engine.ExecuteFormula(context, "=twice(21)"));
            Assert.Equal("42", await engine.ExecuteFormula(context, "=ANSWER()"));
        }

        [Fact]
        public async Task Lambda_parameters_are_named_by_their_text_and_map_applies_it()
        {
            var context = TableContext();

            // The parameter x is read back as [x]; MAP doubles 2, 4 and 9, and SUM gives 30.
            Assert.Equal("30", await engine.ExecuteFormula(context, "=SUM(MAP([T]![2][1]:[2][3], LAMBDA(x, [x]*2)))"));
        }

        [Fact]
        public void Formula_ranges_name_fields_table_cells_ranges_and_environment()
        {
            var context = TableContext();
            // With T as the current table, a bare field with a row index such as [Qty][2] resolves
            // to a cell of T.
            context.LoadCurrentTableName("T");

            var names = Executor.GetFormulaRanges("=[Total] + [Qty][2] + SUM([T]![1][1]:[2][2]) + LEN(FORM_ID)", context);
            // Qty is the second column of T, so [Qty][2] becomes "T 2 2"; the range then expands
            // row by row, column within row, and the duplicate "T 2 2" is kept.
            Assert.Equal(new[] { "Total", "T 2 2", "T 1 1", "T 2 1", "T 1 2", "T 2 2", "FORM_ID" }, names.Select(x => x.Name));
            Assert.Equal(DependencyType.EnvironmentVariable, names.Last().Type);

            // Comparing EDITED_FIELD with a literal yields a single dependency on that field, at
            // medium priority, in place of the variable itself.
            var edited = Executor.GetFormulaRanges("=IF(EDITED_FIELD = \"Qty\", 1, 0)", context).Single();
            Assert.Equal(("Qty", DependencyPriority.Medium), (edited.Name, edited.Priority));
        }

        [Fact]
        public async Task Recalculation_runs_everything_then_only_what_depends_on_the_edited_field()
        {
            var context = new CalculatorContext();
            var fields = new[] { "Qty", "Price", "Total", "Tax", "Note" }.ToDictionary(x => x, x => new Field { Name = x });
            // Tax is listed before Total, and Qty and Price have no formula, so run order cannot
            // simply follow list order.
            engine.LoadFormulas(new List<FormulaData>
            {
                new FormulaData { Id = "Tax", Formula = "=[Total]/10", Target = fields["Tax"] },
                new FormulaData { Id = "Total", Formula = "=[Qty]*[Price]", Target = fields["Total"] },
                new FormulaData { Id = "Qty", Target = fields["Qty"] },
                new FormulaData { Id = "Price", Target = fields["Price"] },
                new FormulaData { Id = "Note", Formula = "=IF(EDITED_FIELD = \"Price\", \"price changed\", \"\")", Target = fields["Note"] },
            }, context);
            context.SetData("Qty", new CalculationValue(2m));
            context.SetData("Price", new CalculationValue(5m));

            // Without an edited field every formula runs: Total is 2*5 = 10 and Tax is 10/10 = 1.
            var all = await engine.RunFormulaList(context);
            Assert.Empty(all.FormulaErrors);
            Assert.Equal("10", all.Calculations.Single(x => x.Target.Name == "Total").Result);
            Assert.Equal("1", all.Calculations.Single(x => x.Target.Name == "Tax").Result);

            // EDITED_FIELD must name Price before the run, or the Note formula would yield an
            // empty text.
            context.AddEnvironmentVariable(CalculatorContext.EditedFieldKey, "Price");
            context.SetData("Price", new CalculationValue(7m));
            var results = new List<string>();
            var edited = await engine.RunFormulaList(context, "Price", false, calc => results.Add(calc.Target.Name + "=" + calc.Result));
            // Starting from Price, only Price and what depends on it run, each after its inputs:
            // Total 2*7 = 14, Tax 14/10 = 1.4, then Note; Qty is not recalculated.
            Assert.Equal(new[] { "Price=7", "Total=14", "Tax=1.4", "Note=price changed" }, results);
            Assert.Equal(4, edited.Calculations.Count);
        }

        [Fact]
        public async Task An_overridable_field_keeps_the_value_the_user_typed()
        {
            var context = new CalculatorContext();
            var total = new Field { Name = "Total", AllowOverride = true };
            engine.LoadFormulas(new List<FormulaData> { new FormulaData { Id = "Total", Formula = "=1+1", Target = total } }, context);
            context.SetData("Total", new CalculationValue("99"));
            context.AddEnvironmentVariable(CalculatorContext.EditedFieldKey, "Total");

            // Total is both the edited field and overridable, so its formula result 2 does not
            // replace the typed "99".
            var result = await engine.RunFormulaList(context, "Total");

            Assert.Equal("99", result.Calculations.Single().Result);
        }

        [Fact]
        public async Task A_failing_formula_is_reported_and_the_rest_still_run()
        {
            var context = new CalculatorContext();
            engine.LoadFormulas(new List<FormulaData>
            {
                new FormulaData { Id = "Bad", Formula = "=UNKNOWNFUNC(1)", Target = new Field { Name = "Bad" } },
                new FormulaData { Id = "Good", Formula = "=2*3", Target = new Field { Name = "Good" } },
            }, context);

            var result = await engine.RunFormulaList(context);

            // The unknown function lands in FormulaErrors while the other formula still produces
            // 6, and only that one appears in Calculations.
            Assert.Equal("Bad", result.FormulaErrors.Single().Id);
            Assert.Equal("6", result.Calculations.Single().Result);
        }

        [Fact]
        public async Task Format_applies_a_format_formula_or_a_text_format()
        {
            var context = new CalculatorContext();

            // A format starting with "=" is run as a formula with the input bound to [value];
            // otherwise it is treated as a number format, here one decimal place.
            Assert.Equal("3.14", await Executor.Format("3.14159", "=ROUND([value], 2)", context));
            Assert.Equal("3.1", await Executor.Format("3.14159", "0.0", context));
        }

        [Theory]
        [InlineData("=SUM(1, \"abc)", "Text not closed", 8)]
        [InlineData("=[Total + 1", "Bracket not closed", 1)]
        [InlineData("=1+2)", "Unexpected )", 4)]
        [InlineData("=1+*2", "Missing operand after +", 2)]
        [InlineData("=(1+2", "Expression not closed", 1)]
        [InlineData("=NOPE(1)", "NOPE is not a valid function", 1)]
        public void Validation_reports_the_error_token_and_its_position(string formula, string error, int position)
        {
            // Each position is the 0-based index, counting the "=", of the token where the error
            // starts: the opening quote at 8, the "[" at 1, the ")" at 4, the "+" at 2, the "(" at
            // 1 and NOPE at 1.
            var result = Validator.ValidateFormula(formula);

            Assert.False(result.Valid);
            Assert.Equal((error, position), (result.Errors[0].Error, result.Errors[0].Position));
        }

        [Fact]
        public void A_good_formula_validates()
        {
            // Covers comparison, a table range, concatenation, unary minus and percent in one
            // valid formula.
            Assert.True(Validator.ValidateFormula("=IF([a] >= 2, SUM([T]![1][1]:[1][3]) & \"x\", -[b]%)").Valid);
        }

        private class FilterDialect : FunctionDialect
        {
            /// <summary>
            /// Names are lower-cased before matching, so "AND" and "and" both resolve; any other
            /// name falls back to the base dialect.
            /// </summary>
            public override System.Func<IFunctionArguments, CalculatorContext, Task<ICalculationValue>> GetFunc(string name)
            {
                switch (name.ToLower())
                {
                    case "=": return RemoteFilterFunctions.eq;
                    case "<>": return RemoteFilterFunctions.ne;
                    case "and": return RemoteFilterFunctions.and;
                    default: return base.GetFunc(name);
                }
            }
        }

        [Fact]
        public async Task A_filter_formula_builds_a_remote_filter_tree()
        {
            var context = new CalculatorContext(new FilterDialect());
            // Indexes maps a field name to the key written into the filter, so "Status" becomes
            // "c1" and "Owner" becomes "c2".
            context.Indexes = new Dictionary<string, string> { { "Status", "c1" }, { "Owner", "c2" } };
            context.SetData("Me", new CalculationValue("ann"));

            var filter = await engine.ExecuteFormula(context, "=AND(\"Status\" = \"Open\", \"Owner\" <> [Me])");

            // The AND node has null lhs and rhs and holds the two comparisons as operands; [Me] is
            // resolved to its value "ann" before it is placed in rhs.
            Assert.Equal("{\"lhs\":null,\"rhs\":null,\"op\":\"and\",\"operands\":[{\"lhs\":\"c1\",\"rhs\":\"Open\",\"op\":\"eq\",\"operands\":null},{\"lhs\":\"c2\",\"rhs\":\"ann\",\"op\":\"ne\",\"operands\":null}]}", filter);
        }
    }
}
