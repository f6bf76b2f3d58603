/*
 * Evaluates a template's visibility and color formulas against one form's values and caches each
 * result by element Id for the PDF renderer. The constructor builds a calculator context from the
 * template's table definitions and the form's values, then registers the template's named
 * functions on that context's dialect. RunCalculations walks the pages and their field positions.
 * When the template has no pages, it walks the tabs, sections and positions of the first data
 * layout instead, and stores every outcome in the public dictionaries. The Is*Visible and
 * GetFieldPositionColor lookups read those dictionaries and otherwise fall back to each element's
 * static setting, so they reflect formulas only after RunCalculations has finished.
 */
using DrabeRia.Calculator;
using DrabeRia.Common.Contracts.Template.Dtos;
using DrabeRia.Common.Contracts.Template.Enums;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DrabeRia.Common.PdfGenerator.Core
{
    public class CalculationRunner
    {
        /// <summary>
        /// Keys looked up in each element's Formulas dictionary; a formula runs only when its
        /// element has an entry under one of these names.
        /// </summary>
        private const string VisibleKey = "Visible";
        private const string ColorKey = "Color";

        private FormDto form;
        private TemplateDto template;
        /// <summary>
        /// The engine and context are built once in the constructor and reused for every formula,
        /// so all formulas share the same form data, tables and named functions.
        /// </summary>
        private CalculationEngine calculationEngine;
        private CalculatorContext context;

        /// <summary>
        /// Results keyed by element Id. Entries are written with Dictionary.Add, so two elements
        /// sharing an Id, or a second RunCalculations on the same instance, throws
        /// ArgumentException. An Id missing here means no formula was run for that element.
        /// </summary>
        public Dictionary<Guid, bool> fieldPositionVisibleResults { get; set; } = new Dictionary<Guid, bool>();
        public Dictionary<Guid, bool> pageVisibleResults { get; set; } = new Dictionary<Guid, bool>();
        public Dictionary<Guid, string> fieldPositionColorResults { get; set; } = new Dictionary<Guid, string>();
        public Dictionary<Guid, bool> dataLayoutTabVisibleResults { get; set; } = new Dictionary<Guid, bool>();
        public Dictionary<Guid, bool> dataLayoutSectionVisibleResults { get; set; } = new Dictionary<Guid, bool>();
        public Dictionary<Guid, bool> dataLayoutPositionVisibleResults { get; set; } = new Dictionary<Guid, bool>();

        public CalculationRunner(FormDto form, TemplateDto template)
        {
            this.form = form;
            this.template = template;

            calculationEngine = new CalculationEngine();
            // CreateContext reads both form and template, so both are assigned above first; the
            // named functions below are then added to this context's dialect.
            context = CreateContext();

            if (this.template.NamedFunctions != null)
            {
                foreach (var templateFunc in this.template.NamedFunctions)
                {
                    // A function with no Arguments list is registered with an empty argument-name
                    // array rather than null.
                    context.Dialect.AddNamedFunc(new DrabeRia.Calculator.NamedFunction()
                    {
                        Name = templateFunc.Name,
                        ArgumentNames = templateFunc.Arguments != null ? templateFunc.Arguments.Select(x => x.Name).ToArray() : new string[0],
                        Definition = templateFunc.Definition
                    });
                }
            }
        }

        /// <summary>
        /// Passing false skips every Visible formula, leaving the visibility lookups on static
        /// values, while Color formulas on field positions still run. Formulas are awaited one at a
        /// time, in template order.
        /// </summary>
        public async Task RunCalculations(bool runVisibilityCalcs)
        {
            if (this.template.Pages != null)
            {
                foreach (var page in this.template.Pages)
                {
                    if (runVisibilityCalcs && page.Formulas != null && page.Formulas.ContainsKey(VisibleKey))
                    {
                        var result = await ExecuteFormula(page.Formulas[VisibleKey]);
                        // The text result is reduced to a bool; a formula that throws yields ""
                        // from ExecuteFormula, which stores false and hides the page.
                        pageVisibleResults.Add(page.Id, CheckIfCalculationValueIsTrue(result));
                    }
                    if (page.FieldPositions != null)
                    {
                        foreach (var fieldPosition in page.FieldPositions)
                        {
                            if (fieldPosition.Formulas != null)
                            {
                                if (runVisibilityCalcs && fieldPosition.Formulas.ContainsKey(VisibleKey))
                                {
                                    var result = await ExecuteFormula(fieldPosition.Formulas[VisibleKey]);
                                    fieldPositionVisibleResults.Add(fieldPosition.Id, CheckIfCalculationValueIsTrue(result));
                                }

                                if (fieldPosition.Formulas.ContainsKey(ColorKey))
                                {
                                    var result = await ExecuteFormula(fieldPosition.Formulas[ColorKey]);
                                    // The raw result text is stored as the color without checking
                                    // it; a failing formula stores "", which GetFieldPositionColor
                                    // then returns instead of the static color.
                                    fieldPositionColorResults.Add(fieldPosition.Id, result);
                                }
                            }
                        }
                    }
                }
            }

            // Grids support
            // Because there is no explicit flag for template using grids
            // we use fact that Pages are empty or null
            // as a hint, that template here is grid
            if ((this.template.Pages == null || this.template.Pages.Count == 0) &&
                this.template.DataLayouts != null &&
                this.template.DataLayouts.Count > 0)
            {
                // Only the first data layout is evaluated; any further layouts get no formula
                // results.
                var dataLayout = this.template.DataLayouts[0];
                foreach (var tab in dataLayout.DataLayoutTabs)
                {
                    if (runVisibilityCalcs && tab.Formulas != null && tab.Formulas.ContainsKey(VisibleKey))
                    {
                        var result = await ExecuteFormula(tab.Formulas[VisibleKey]);
                        dataLayoutTabVisibleResults.Add(tab.Id, CheckIfCalculationValueIsTrue(result));
                    }

                    if (tab.Sections != null)
                    {
                        foreach (var section in tab.Sections)
                        {
                            if (runVisibilityCalcs && section.Formulas != null && section.Formulas.ContainsKey(VisibleKey))
                            {
                                var result = await ExecuteFormula(section.Formulas[VisibleKey]);
                                dataLayoutSectionVisibleResults.Add(section.Id, CheckIfCalculationValueIsTrue(result));
                            }

                            if (section.Positions != null)
                            {
                                foreach (var position in section.Positions)
                                {
                                    // Data layout positions carry only visibility formulas here;
                                    // no colors are computed for them.
                                    if (runVisibilityCalcs && position.Formulas != null && position.Formulas.ContainsKey(VisibleKey))
                                    {
                                        var result = await ExecuteFormula(position.Formulas[VisibleKey]);
                                        dataLayoutPositionVisibleResults.Add(position.Id, CheckIfCalculationValueIsTrue(result));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any exception from the engine is swallowed and reported as an empty string, which the
        /// visibility check reads as false.
        /// </summary>
        public async Task<string> ExecuteFormula(string formula)
        {
            try
            {
                return await calculationEngine.ExecuteFormula(context, formula);
            }
            catch (Exception)
            {
                return "";
            }
        }

        public bool IsPageVisible(PageDto page)
        {
            if (pageVisibleResults.ContainsKey(page.Id))
            {
                return pageVisibleResults[page.Id];
            }
            // With no formula result, a null Visible means visible and otherwise the stored flag
            // decides: null gives true, true gives true, false gives false. The tab, section and
            // position lookups below follow the same rule.
            return page.Visible == null || (page.Visible ?? false);
        }

        public bool IsFieldPositionVisible(FieldPositionDto fieldPosition)
        {
            if (fieldPositionVisibleResults.ContainsKey(fieldPosition.Id))
            {
                return fieldPositionVisibleResults[fieldPosition.Id];
            }
            return fieldPosition.Visible == null || (fieldPosition.Visible ?? false);
        }

        public string GetFieldPositionColor(FieldPositionDto fieldPosition)
        {
            if (fieldPositionColorResults.ContainsKey(fieldPosition.Id))
            {
                return fieldPositionColorResults[fieldPosition.Id];
            }
            // Falls back to the field's own color, and to black when that is null as well.
            return fieldPosition.Color ?? "#000000";
        }

        public bool IsTabVisible(DataLayoutTabDto tab)
        {
            if (dataLayoutTabVisibleResults.ContainsKey(tab.Id))
            {
                return dataLayoutTabVisibleResults[tab.Id];
            }
            return tab.Visible == null || (tab.Visible ?? false);
        }

        public bool IsSectionVisible(DataLayoutSectionDto section)
        {
            if (dataLayoutSectionVisibleResults.ContainsKey(section.Id))
            {
                return dataLayoutSectionVisibleResults[section.Id];
            }
            return section.Visible == null || (section.Visible ?? false);
        }

        public bool IsPositionVisible(DataLayoutPositionDto position)
        {
            if (dataLayoutPositionVisibleResults.ContainsKey(position.Id))
            {
                return dataLayoutPositionVisibleResults[position.Id];
            }
            return position.Visible == null || (position.Visible ?? false);
        }

        private static bool CheckIfCalculationValueIsTrue(string value)
        {
            // Only "true" in any letter case or exactly "1" count as true: "True" gives true,
            // while "1.0", "yes", null or "" give false.
            return !string.IsNullOrEmpty(value) && (value.ToLower() == "true" || value == "1");
        }

        private CalculatorContext CreateContext()
        {
            // Now is captured once, when the context is built, rather than per formula.
            var ctx = new CalculatorContext(null)
            {
                Now = DateTimeOffset.Now
            };

            //Create calculcation data from fields
            if (this.template.Fields != null)
            {
                // Table structures and their columns are registered before any form values are
                // set.
                foreach (var field in this.template.Fields)
                {
                    if (field.Type == FieldType.Table)
                    {
                        ctx.AddTable(new Table()
                        {
                            Id = field.Id.ToString(),
                            Name = field.Name,
                            Columns = field.Columns.Select(column => new Column()
                            {
                                Id = column.Id.ToString(),
                                Name = column.Name,
                                SortOrder = column.SortOrder,
                                ColumnNumber = column.ColumnNumber
                            }).ToList()
                        });
                    }
                }
            }

            //Set fields' data from formvalues
            foreach (var value in this.form.Values)
            {
                // Form values whose FieldId matches no template field are skipped.
                var field = template.Fields.Where(f => f.Id == value.FieldId).FirstOrDefault();
                if (field == null)
                {
                    continue;
                }

                if (field.Type == FieldType.Table)
                {
                    AddTableFormValues(ctx, field, value);
                }
                else
                {
                    // Non-table fields are stored under the field's Name, not its Id, so formulas
                    // refer to them by name.
                    CalculationValue calcValue = new CalculationValue(value.Value);

                    // For Date fields only the text before the first "T" is parsed, so a value
                    // like "YYYY-MM-DDThh:mm" keeps just its date part; DateTime fields parse the
                    // whole string. If parsing fails, or the field has another type, DateValue
                    // stays unset and only the plain value is available.
                    if (!string.IsNullOrEmpty(value.DateTimeValue))
                    {
                        // Date without time
                        if (field.Type == FieldType.Date && DateTimeOffset.TryParse(value.DateTimeValue.Split(new[] { "T" }, StringSplitOptions.None)[0], out var dateValueNoTime))
                        {
                            calcValue.DateValue = dateValueNoTime;
                        }
                        // Date including time
                        else if (field.Type == FieldType.DateTime && DateTimeOffset.TryParse(value.DateTimeValue, out var dateValue))
                        {
                            calcValue.DateValue = dateValue;
                        }
                    }

                    ctx.SetData(field.Name, calcValue);
                }
            }

            // Add variables that we now have access to
            ctx.AddEnvironmentVariable("FORM_ID", this.form.Id);
            // FORM_ID carries the form's Id, and PUBLICFORM is always "false" for contexts built
            // here.
            ctx.AddEnvironmentVariable("PUBLICFORM", "false");

            return ctx;
        }

        /// <summary>
        /// Flattens a table value into one calculator entry per cell; it adds nothing when the
        /// value has no rows.
        /// </summary>
        private void AddTableFormValues(CalculatorContext ctx, FieldDto field, ValueDto value)
        {
            if (value.Rows == null)
            {
                return;
            }

            foreach (var row in value.Rows)
            {
                foreach (var col in row.Columns)
                {
                    // Cells are matched to column definitions by ColumnNumber; a cell with no
                    // matching column is dropped.
                    var tableField = field.Columns.Where((x) => x.ColumnNumber == col.ColumnNumber).FirstOrDefault();
                    if (tableField != null)
                    {
                        // Keys take the form "<table name> <SortOrder + 1> <RowNumber + 1>", both
                        // one-based. For a table named Items, a column with SortOrder 0 and a cell
                        // in RowNumber 2 give "Items 1 3". The column position comes from
                        // SortOrder, not from the ColumnNumber used for matching.
                        var key = $"{field.Name} {tableField.SortOrder + 1} {row.RowNumber + 1}";
                        CalculationValue calcValue = new CalculationValue(col.Value);

                        // The column's Type is an int, hence the casts; date parsing follows the
                        // same rules as for ordinary fields.
                        if (!string.IsNullOrEmpty(col.DateTimeValue))
                        {
                            // Date without time
                            if (tableField.Type == (int)FieldType.Date && DateTimeOffset.TryParse(col.DateTimeValue.Split(new[] { "T" }, StringSplitOptions.None)[0], out var dateValueNoTime))
                            {
                                calcValue.DateValue = dateValueNoTime;
                            }
                            // Date including time
                            else if (tableField.Type == (int)FieldType.DateTime && DateTimeOffset.TryParse(col.DateTimeValue, out var dateValue))
                            {
                                calcValue.DateValue = dateValue;
                            }
                        }

                        ctx.SetData(key, calcValue);
                    }
                }
            }
        }
    }
}
