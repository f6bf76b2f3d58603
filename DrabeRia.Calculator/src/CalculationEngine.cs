/*
 * Evaluates a set of formulas against a CalculatorContext. LoadFormulas builds the formula map and
 * notes which entries clear on change. RunFormulaList then walks one entry's child formulas in
 * list order. For each it points the context at the formula's field, evaluates or reuses a stored
 * value, applies any format and writes the result back with SetData, so later formulas can read
 * earlier results. Successes return as Calculation records and per-formula failures as
 * FormulaError entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace DrabeRia.Calculator
{
    public class CalculationEngine
    {
        public const string RootKey = "$root";
        public const string LineReturn = "\n\r";
        public const string DoubleLineReturn = LineReturn + LineReturn;
        
        Dictionary<string, FormulaData> formulaMap = new Dictionary<string, FormulaData>();

        public List<string> ClearableFields { get; private set; } = new List<string>();

        /// <summary>
        /// ClearableFields is appended to rather than reset, so a second call adds its ids after
        /// those from the first, duplicates included.
        /// </summary>
        public void LoadFormulas(List<FormulaData> data, CalculatorContext context)
        {
            formulaMap = FormulaMapBuilder.Build(data, context);
            foreach (var fieldData in formulaMap.Values)
            {
                if (fieldData.ClearOnChange)
                {
                    ClearableFields.Add(fieldData.Id);
                }
            }
        }

        public int GetFormulaCount()
        {
            return formulaMap.Count();
        }

        public bool HasFormula(string name)
        {
            return formulaMap.ContainsKey(name);
        }

        public FormulaData GetFormula(string name)
        {
            if (!formulaMap.ContainsKey(name))
            {
                return null;
            }
            return formulaMap[name];
        }

        /// <summary>
        /// True only when the named entry exists and has either child formulas or a non-blank
        /// Format; an entry with neither has nothing to run.
        /// </summary>
        public bool CanRunFormula(string name)
        {
            var formula = formulaMap.ContainsKey(name) ? formulaMap[name] : null;
            return (formula != null && (formula.FormulaList.Count > 0 || !String.IsNullOrWhiteSpace(formula.Format)));
        }

        /// <summary>
        /// Maps each TargetId to the Target of the first entry met in enumeration that has a
        /// non-null Target; later entries with the same TargetId are ignored.
        /// </summary>
        public Dictionary<string, ICalculable> GetCalculables()
        {
            var calculables = new Dictionary<string, ICalculable>();

            var filtered = formulaMap.Where(obj => obj.Value.Target != null);
            foreach (var calculableField in filtered)
            {
                if (calculables.ContainsKey(calculableField.Value.TargetId) == false)
                {
                    calculables[calculableField.Value.TargetId] = calculableField.Value.Target;
                }
            }
            return calculables;
        }

        public async Task<string> ExecuteFormula(CalculatorContext context, string formula)
        {
            return await Executor.Exec(formula, context);
        }

        public async Task<object> ExecuteFormulaRaw(CalculatorContext context, string formula)
        {
            var raw =  await Executor.ExecRaw(formula, context);
            return raw?.Value;
        }

        /// <summary>
        /// A blank key falls back to RootKey, and an unknown key gives a result with two empty
        /// lists. Each child formula is handled on its own: an empty Id or any exception becomes a
        /// FormulaError and the loop moves on to the next formula.
        /// </summary>
        public async Task<CalculationResult> RunFormulaList(CalculatorContext context, String formulaDataRootKey = null, bool runOnLoadCalcsOnly = false, Action<Calculation> onFormulaResult = null)
        {
            if (String.IsNullOrWhiteSpace(formulaDataRootKey))
            {
                formulaDataRootKey = RootKey;
            }

            if (!formulaMap.ContainsKey(formulaDataRootKey))
            {
                return new CalculationResult(null, null);
            }

            var formulaData = formulaMap[formulaDataRootKey];
            var calculables = GetCalculables();
            var calculations = new List<Calculation>();
            var formulaErrors = new List<FormulaError>();

            foreach (var fd in formulaData.FormulaList)
            {
                if (String.IsNullOrEmpty(fd.Id))
                {
                    formulaErrors.Add(GenerateFormulaError(fd, "Null or empty formulaData.Id"));
                }
                else
                {
                    try
                    {
                        // LoadCurrentField runs before evaluation so environment ranges such as
                        // the current field id and name refer to this formula's field.
                        var field = GetField(calculables, fd);
                        context.LoadCurrentField(field);

                        // With runOnLoadCalcsOnly set, formulas with a blank PropertyName are
                        // skipped entirely and their stored data is left untouched.
                        if (ShouldAddCalculable(runOnLoadCalcsOnly, fd.PropertyName))
                        {
                            var result = await GetFormulaResult(context, fd, field);
                            // The result is recorded, stored and reported only when the formula's
                            // TargetId has a calculable; otherwise it is computed and dropped.
                            if (calculables.ContainsKey(fd.TargetId))
                            {
                                var calc = new Calculation(calculables[fd.TargetId], result?.ToString(), result, fd.PropertyName);
                                calculations.Add(calc);
                                // Stored under the formula Id, not the TargetId, so later formulas
                                // read it by that Id.
                                context.SetData(fd.Id, result);
                                onFormulaResult?.Invoke(calc);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        formulaErrors.Add(GenerateFormulaError(fd, "Exception during formula run: " + ExceptionToString(ex)));
                    }
                }
            }
            return new CalculationResult(calculations, formulaErrors);
        }

        /// <summary>
        /// Evaluates the formula when ShouldApplyFormula allows; otherwise it reuses the value
        /// already stored in the context for fd.Id, which may be null. A non-blank Format then
        /// replaces the value with the executor's formatted text. Exceptions are rethrown with the
        /// wrapped details and end up as a FormulaError in RunFormulaList.
        /// </summary>
        async Task<CalculationValue> GetFormulaResult(CalculatorContext context, FormulaData fd, Field field)
        {
            CalculationValue calculationValue = null;
            if(ShouldApplyFormula(context, fd, field))
            {
                try
                {
                    var rawResult = await Executor.ExecRaw(fd.Formula, context);
                    // Anything other than a CalculationValue is kept only as its string form; a
                    // null result gives a CalculationValue whose Value is null.
                    calculationValue = rawResult as CalculationValue ?? new CalculationValue {Value = rawResult?.ToString()};
                }
                catch (Exception ex)
                {
                    throw new Exception("Executor.Exec encountered an exception after ShouldApplyFormula: " + ExceptionToString(ex));
                }
            }
            else
            {
                calculationValue = context?.GetDataForRange(fd.Id);
            }

            if (String.IsNullOrWhiteSpace(fd.Format))
            {
                return calculationValue;
            }

            try
            {
                var CalcValue = new CalculationValue();
                CalcValue.Value = await Executor.Format(calculationValue?.ToString(), fd.Format, context);
                return CalcValue;
            }
            catch (Exception e)
            {
                throw new Exception("Executor.Format encountered an exception: " + ExceptionToString(e));
            }
        }

        bool ShouldApplyFormula(CalculatorContext context, FormulaData fd, Field field)
        {
            return IsValidFormula(context, fd) && !FieldHasOverride(context, field);
        }

        /// <summary>
        /// True only when the field allows override and is the one named by the EDITED_FIELD
        /// variable, so a value the user just entered is kept instead of being recalculated.
        /// </summary>
        bool FieldHasOverride(CalculatorContext context, Field field)
        {
            if (field != null && field.AllowOverride == true && field.AllowOverride.HasValue)
            {
                if (context.GetEnvironmentVariable(CalculatorContext.EditedFieldKey) as string == field.Name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A formula starting with "=" always qualifies; any other non-blank formula runs only when
        /// EDITED_FIELD is set to an empty string, not when it is missing.
        /// </summary>
        bool IsValidFormula(CalculatorContext context, FormulaData fd)
        {
            return !String.IsNullOrWhiteSpace(fd.Formula) && (fd.Formula.StartsWith("=") || context.GetEnvironmentVariable(CalculatorContext.EditedFieldKey) as string == "");
        }

        bool ShouldAddCalculable(bool runOnLoadCalcsOnly, string propertyName)
        {
            if (!runOnLoadCalcsOnly)
            {
                return true;
            }
            return !string.IsNullOrWhiteSpace(propertyName) && propertyName.Length > 0;
        }

        /// <summary>
        /// Looks up calculables by the formula Id and uses the match only when it is a Field.
        /// Otherwise a new Field named after the Id is returned, so LoadCurrentField always
        /// receives a non-null field.
        /// </summary>
        static Field GetField(Dictionary<string, ICalculable> calculables, FormulaData formulaData)
        {
            return (calculables.ContainsKey(formulaData.Id) && calculables[formulaData.Id] is Field field) ? field : new Field { Name = formulaData.Id };
        }

        FormulaError GenerateFormulaError(FormulaData formulaData, string errorMessage)
        {
            return new FormulaError
            {
                Id = formulaData.Id,
                PropertyName = formulaData.PropertyName,
                Formula = formulaData.Formula,
                ErrorMessage = errorMessage
            };
        }

        /// <summary>
        /// Joins the message, the stack trace, then the text of the inner exception and, for an
        /// AggregateException, each inner exception, with DoubleLineReturn between parts. Each
        /// property read sits in its own try block, so a throwing property yields placeholder text
        /// instead of a second exception.
        /// </summary>
        public static string ExceptionToString(Exception e)
        {
            var message = "";
            string msg, stackTrace;

            try
            {
                msg = e.Message;
            }
            catch
            {
                msg = "Exception message could not be obtained";
            }

            try
            {
                stackTrace = e.StackTrace;
            }
            catch
            {
                stackTrace = "Exception stack trace could not be obtained";
            }

            try
            {
                var inner = e?.InnerException;
                if (inner != null)
                {
                    message = ExceptionToString(inner);
                }

                if (e is AggregateException ag)
                {
                    if (ag.InnerExceptions != null)
                    {
                        foreach (var exep in ag.InnerExceptions)
                        {
                            message += (ExceptionToString(exep) + DoubleLineReturn);
                        }
                    }
                }
            }
            catch
            {
                message = "Inner exception could not be accessed";
            }

            var retVal = msg + DoubleLineReturn + stackTrace;
            if(!String.IsNullOrWhiteSpace(message))
            {
                retVal += DoubleLineReturn + message;
            }
            return retVal;
        }
    }
}
