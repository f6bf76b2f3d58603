/*
 * Builds formulas from a form's template and runs them through a calculation engine whenever a
 * field is edited or the form is evaluated as a whole, then writes the results back onto the
 * form's view models. InjectCalculatorIntoForm wires this runner into the form and its values, and
 * it is the only place formulas are loaded into the engine. Each Process call waits on a
 * single-slot semaphore, builds a fresh context with CreateContext, runs the formula list and
 * hands the results to UpdateValues. UpdateValues saves each result, maintains automatic tags and
 * raises FormValuesUpdated. GetSqlFilter reuses CreateContext with a filter dialect to turn a
 * filter expression into query text.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

using Newtonsoft.Json;

using DrabeRia.Calculator;
using DrabeRia.Common.Contracts.Shared.Types;
using Mobile.Common.Enums;

using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.WebServices;
using Client.Core.ViewModels;
using Client.Core.Helpers;


namespace Client.Core.BusinessLayer.Calculation
{
    public class CalculationRunner
    {
        /// <summary>
        /// Engine that holds the loaded formulas; Process, GetSqlFilter, ClearSignatures and
        /// CanProcess all share this one instance.
        /// </summary>
        private CalculationEngine calculator;

        /// <summary>
        /// Built once from Template in the constructor and used for normal runs; GetSqlFilter
        /// builds its own filter dialect instead.
        /// </summary>
        private IDialect dialect;

        /// <summary>
        /// Single slot, so runs are serialized; SemaphoreSlim is not reentrant, so Process must not
        /// be awaited from inside a run.
        /// </summary>
        private readonly SemaphoreSlim processing = new SemaphoreSlim(1, 1);

        public FormViewModel Form { get; private set; }

        public TemplateViewModel Template { get; private set; }

        public WebService WSClient { get; set; }

        public EmployeeDef CurrentUser { get; set; }

        public LocationManager LocationManager { get; set; }

        public ClientDef Client { get; set; }

        public IList<Guid> CurrentUserGroupIds { get; internal set; }

        /// <summary>
        /// InjectCalculatorIntoForm sets a bare context here, and ProcessAlone replaces it with a
        /// fresh one on every run that evaluates formulas.
        /// </summary>
        public MobileCalculatorContext CalculatorContext { get; private set; }

        public delegate void FormValuesUpdatedHandler(FormViewModel form);

        /// <summary>
        /// Raised only when an edited target was given: directly on a Basic license, otherwise from
        /// UpdateValues when something visible changed.
        /// </summary>
        public event FormValuesUpdatedHandler FormValuesUpdated;

        /// <summary>
        /// With no form, Template stays null and GetFormulas returns an empty list.
        /// </summary>
        public CalculationRunner(FormViewModel form = null, CalculationEngine calculator = null)
        {
            Template = form?.Template;
            Form = form;
            this.calculator = calculator ?? new CalculationEngine();
            this.dialect = new MobileFunctionDialect(this.Template);
        }

        /// <summary>
        /// The context built here carries only the dialect, the culture and the tables; user, form
        /// data and target are added per run by CreateContext.
        /// </summary>
        public void InjectCalculatorIntoForm()
        {
            this.CalculatorContext = new MobileCalculatorContext(this.dialect);
            // The culture is changed only for a non-blank locale, so a missing Client keeps the
            // context default.
            if (!string.IsNullOrWhiteSpace(this.Client?.Locale))
                this.CalculatorContext.SetCalculatorCulture(this.Client.Locale);

            this.Form.Calculator = this;
            foreach (FieldValueViewModel f in this.Form.ValuesMap.Values)
                f.Calculator = this;

            // Formulas are built from the form's current values, so ValuesMap must be filled
            // before this is called.
            List<FormulaData> formulas = this.GetFormulas();
            LoadTables(this.CalculatorContext);

            this.calculator.LoadFormulas(formulas, this.CalculatorContext);
        }

        /// <summary>
        /// Concatenates template formulas, then one formula per auto tag, then field and table-cell
        /// formulas, in that order.
        /// </summary>
        public List<FormulaData> GetFormulas()
        {
            if (this.Template == null)
            {
                return new List<FormulaData>();
            }

            var formulas = new List<FormulaData>();
            formulas.AddRange(GetIFormulas());
            formulas.AddRange(GetAutoTagFormulas());
            formulas.AddRange(GetFieldValueCalcFormulas());

            return formulas;
        }

        /// <summary>
        /// Each call returns a new context, so nothing from an earlier run leaks into the next. Now
        /// is captured once, so every formula in a run sees the same time.
        /// </summary>
        public MobileCalculatorContext CreateContext(IDialect dialect, IMobileCalculable target = null, CalculationFieldValue newValue = null, int column = -1, int row = -1)
        {
            MobileCalculatorContext context = new MobileCalculatorContext(dialect)
            {
                LocationManager = LocationManager,
                Now = DateTimeOffset.Now,
            };

            context.LoadDateFormatterIntoContext();
            // The target is registered under its calc name; with no target, the name is an empty
            // string.
            context.LoadTargetIntoContext(target, newValue, target != null ? GetCalcName(target, column, row) : "");
            context.LoadUserIntoContext(this.CurrentUser, this.CurrentUserGroupIds);
            // All stored form values are loaded here; ProcessAlone later overwrites the edited
            // field with its pending value.
            context.SetData(this.Form.ValuesMap);
            LoadTables(context);
            context.SetNextAutoNumber(this.WSClient);
            
            // Add Form ID to context
            context.AddEnvironmentVariable("FORM_ID", Form.Id.ToString());
            // This runner always marks the form as not public.
            context.AddEnvironmentVariable("PUBLICFORM", "false");
            if (!string.IsNullOrWhiteSpace(this.Client?.Locale))
                context.SetCalculatorCulture(this.Client.Locale);

            return context;
        }

        /// <summary>
        /// Runs the filter as a formula under a filter dialect: the remote dialect when remote is
        /// true, otherwise the SQLite one. The result is the filter rewritten in that dialect;
        /// indexes are attached to the context after it is built.
        /// </summary>
        public async Task<string> GetSqlFilter(string filter, Dictionary<string, string> indexes, bool remote)
        {
            IDialect dialect;
            
            if (remote)
                dialect = new RemoteFilterDialect(this.Template);
            else
                dialect = new SqliteFilterDialect(this.Template);

            MobileCalculatorContext context = CreateContext(dialect, null, null, -1, -1);
            context.Indexes = indexes;

            return await calculator.ExecuteFormula(context, filter);
        }

        /// <summary>
        /// Runs one at a time: a run reads the form's values when it starts and writes its results
        /// when it ends, so a run beside another (two fields left in quick succession) would miss
        /// the other's edit and could overwrite its results.
        /// </summary>
        public async Task<bool> Process(IMobileCalculable target = null, CalculationFieldValue newValue = null, int column = -1, int row = -1, bool runOnLoadCalcsOnly = false)
        {
            await this.processing.WaitAsync();
            try
            {
                return await this.ProcessAlone(target, newValue, column, row, runOnLoadCalcsOnly);
            }
            finally
            {
                // Released in finally, so a run that throws does not block every later run.
                this.processing.Release();
            }
        }

        /// <summary>
        /// Takes one of three paths: a Basic license skips formulas entirely; a full or
        /// engine-known target runs formulas; any other target just saves its value. Only the Basic
        /// path returns false.
        /// </summary>
        private async Task<bool> ProcessAlone(IMobileCalculable target, CalculationFieldValue newValue, int column, int row, bool runOnLoadCalcsOnly)
        {
            // Check if calculations are turned on
            if (this.ClientLicenseIsBasic())
            {
                // No formulas run, so the new value is saved straight onto the target's property
                // and listeners are told.
                if (target != null)
                {
                    target.SavePropertyValue(target.PropertyName, newValue?.ToCalculationValue());
                    this.FormValuesUpdated?.Invoke(this.Form);
                }

                return false;
            }

            CalculationResult calculationResult = null;

            // A null target means a full run; an edited target runs formulas only when the engine
            // knows a formula under its calc name.
            if (target == null || CanProcess(target, column, row))
            {
                this.CalculatorContext = CreateContext(this.dialect, target, newValue, column, row);

                if (target != null)
                {
                    // Running calculations on a specific value
                    string fieldKey = this.CalculatorContext.GetEnvironmentVariable("EDITED_FIELD") as string;
                    // Overwrites the stored value with the edit, so the formulas see what was just
                    // typed.
                    this.CalculatorContext.SetData(fieldKey, newValue?.ToCalculationValue());
                    // The edited field is passed as the root key, and runOnLoadCalcsOnly is forced
                    // to false whatever the caller passed.
                    calculationResult = await this.calculator.RunFormulaList(this.CalculatorContext, fieldKey, runOnLoadCalcsOnly: false, onFormulaResult: null);

                    // Clear out any attached signatures
                    calculationResult.Calculations.AddRange(this.ClearSignatures(fieldKey));
                }
                else
                {
                    // Running all calculations
                    if (!runOnLoadCalcsOnly)
                    {
                        // Dropdown defaults go into the context before the run so formulas read
                        // them; on-load-only runs skip this.
                        this.SetDropDownDefaultValues(this.Form.ValuesMap, this.CalculatorContext);
                    }
                    calculationResult = await this.calculator.RunFormulaList(this.CalculatorContext, formulaDataRootKey: null, runOnLoadCalcsOnly, onFormulaResult: null);
                }
            }
            else
            {
                // A target the engine has no formula for still gets its value saved, through a
                // single hand-built calculation on its calculable.
                ICalculable calculable = target.GetCalculable();

                calculationResult = new CalculationResult(
                    new List<DrabeRia.Calculator.Calculation>
                    {
                        new DrabeRia.Calculator.Calculation(calculable, newValue?.Value, newValue?.ToCalculationValue(), target.PropertyName)
                    }, null
                );

                // Clear out any attached signatures
                calculationResult.Calculations.AddRange(this.ClearSignatures(this.GetCalcName(target, column, row)));
            }

            // A formula that fails is logged; the others of the run keep their results.
            foreach (FormulaError error in calculationResult.FormulaErrors)
            {
                Logger.LogFormError(this.Form.Id, $"RunFormulaList {error.PropertyName} {error.Formula}", error.ErrorMessage);
            }

            // Only GPS fields get coordinates, and they are fetched on a worker thread that is not
            // awaited, so they can arrive after Process returns.
            if (target is FieldValueViewModel)
            {
                this.AddLocationToValue(target as FieldValueViewModel, this.LocationManager); // This should happen after all calculations are done so that the location isn't overwritten in this.UpdateValues()
            }

            this.UpdateValues(target, newValue, calculationResult.Calculations);

            return true;
        }

        private bool ClientLicenseIsBasic()
        {
			// With no Client, calculations are treated as enabled.
			return this.Client != null && this.Client.GetLicense() == LicenseLevel.Basic;
        }

        /// <summary>
        /// Each calculation is paired with the view model stored in its target's properties. Page
        /// Visible results are moved to the end with true first, so hidden pages are applied last.
        /// Example: [A, PageX Visible "False", B, PageY Visible "True"] is applied as A, B, PageY,
        /// PageX.
        /// </summary>
        private void UpdateValues(IMobileCalculable mainTarget, CalculationFieldValue newValue, List<DrabeRia.Calculator.Calculation> calculations)
        {
            bool invokeEvent = false;
            var calculationsMetadata = calculations.Select(calculation =>
            {
                IMobileCalculable mobileCalculable = this.GetMobileCalculableFromTarget(calculation.Target);
                return new { Calculation = calculation, OriginalCalculationTarget = mobileCalculable };
            }).ToList();

            // After all the regular calculations are run including all the dependencies. Check if the overall page is visible. If it is visible, then make the dependant field calculations visible as well.
            var pageVisibleCalculations = calculationsMetadata
                                      .Where(metadata => metadata.OriginalCalculationTarget is PageViewModel && metadata.Calculation.PropertyName == "Visible")
                                      .OrderByDescending(metadata =>
                                      {
                                          // A result that does not parse as a bool leaves false,
                                          // so it sorts with the hidden pages.
                                          bool.TryParse(metadata.Calculation.Result, out bool isPageVisible);
                                          return isPageVisible;
                                      }).ToList();  

            pageVisibleCalculations.ForEach(metadata => calculationsMetadata.Remove(metadata));
            pageVisibleCalculations.ForEach(metadata => calculationsMetadata.Add(metadata)); // We add it again, but now to the end of the list

            foreach (var metadata in calculationsMetadata)
            {
                DrabeRia.Calculator.Calculation calculation = metadata.Calculation;
                IMobileCalculable mobileCalculableTarget = metadata.OriginalCalculationTarget;

                // Auto-tag calculations have no view model; their target's Name holds the auto
                // tag's Guid, which Guid.Parse requires.
                if (mobileCalculableTarget == null && calculation.PropertyName == "AutoTag")
                {
                    string tagName = calculation.Result;
                    Guid autoTagId = Guid.Parse(calculation.Target.Name);

                    if (this.Form.Tags == null)
                        this.Form.Tags = new List<TagDef>();

                    // Tags linked to this auto tag under another name lose the link. Example: tag
                    // "Urgent" with ids [a, b], and auto tag a now yields "Low": Urgent becomes
                    // Update with [b]. With [a] alone it becomes Delete with [].
                    foreach (TagDef tag in this.Form.Tags.Where(x => x.Name != tagName && x.Operation != Operations.Delete && x.AutoTagIds?.Contains(autoTagId) == true))
                    {
                        // This check runs before the id is removed from AutoTagIds, so the list
                        // is only scanned for other ids.
                        tag.Operation = tag.AutoTagIds.Any(x => x != autoTagId) ? Operations.Update : Operations.Delete;
                        tag.AutoTagIds.Remove(autoTagId);
                        tag.RevisionId = Guid.NewGuid();
                        invokeEvent = true;
                    }

                    // Matching is by name only, so a tag already marked Delete is found too, and
                    // adding the id below sets it back to Update.
                    TagDef createdTag = this.Form.Tags.FirstOrDefault(x => x.Name == tagName);

                    if (createdTag != null)
                    {
                        // Tags without an id list get an empty one. A tag that already holds the
                        // id is left alone, so repeating the same result changes nothing and
                        // raises no event.
                        if (!(createdTag.AutoTagIds ??= new List<Guid>()).Contains(autoTagId))
                        {
                            createdTag.AutoTagIds.Add(autoTagId);
                            // Drops any Guid.Empty entries while the list is being updated.
                            createdTag.AutoTagIds = createdTag.AutoTagIds.Where(x => x != Guid.Empty).ToList();
                            createdTag.Operation = Operations.Update;
                            createdTag.RevisionId = Guid.NewGuid();
                            invokeEvent = true;
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(calculation.Result))
                    {
                        this.Form.Tags.Add(new TagDef()
                        {
                            Name = calculation.Result,
                            Operation = Operations.Update,
                            RevisionId = Guid.NewGuid(),
                            AutoTagIds = new List<Guid>{ autoTagId }
                        });
                        invokeEvent = true;
                    }
                }
                else
                {
                    // An empty property name means the field's value itself. This compares the
                    // stored value before the save below, and it also fires when the result
                    // differs from the value just entered.
                    if (calculation.PropertyName == "" && mobileCalculableTarget is FieldValueViewModel fieldValueViewModel)
                    {
                        invokeEvent |= fieldValueViewModel.Value != calculation.Result || calculation.Result != newValue?.Value;
                    }

                    // A form name built from a "[Name]" placeholder for this target raises the
                    // event even when the value did not change, so the displayed name can refresh.
                    if (!String.IsNullOrEmpty(this.Form.Template.DefaultFormName) && this.Form.Template.DefaultFormName.Contains("[" + calculation.Target.Name + "]"))
                    {
                        invokeEvent = true;
                    }
                    
                    // The raw result is saved rather than its string form.
                    mobileCalculableTarget.SavePropertyValue(calculation.PropertyName, calculation.RawResult);
                }
            }

            // Full runs pass no main target, so they never raise the event.
            if (this.FormValuesUpdated != null && mainTarget != null && invokeEvent)
            {
                this.FormValuesUpdated(this.Form);
            }
        }

        /// <summary>
        /// Returns the view model stored under this key in the calculable's properties, or null
        /// when the key is absent.
        /// </summary>
        private IMobileCalculable GetMobileCalculableFromTarget(ICalculable target)
        {
            if (target.Properties.ContainsKey("ORIGINAL_TARGET_CALCULABLE_FIELD"))
            {
                return (IMobileCalculable)target.Properties["ORIGINAL_TARGET_CALCULABLE_FIELD"];
            }
            return null;
        }

        private void AddLocationToValue(FieldValueViewModel vm, LocationManager lm)
        {
            if (vm?.Field != null)
            {
                if (vm.Field.Type == FieldType.GPS)
                {
                    // Template ids are compared as strings against the onboarding demo template
                    // id.
                    bool isDemoForm = vm.ParentForm.TemplateId.ToString() == Services.Get<Client.Core.BusinessLayer.Onboarding.OnboardingManager>().GetDemoTemplateId();

                    if (!isDemoForm) // Do not get location for the demo form template
                    {
                        Threads.InvokeToWorkerThread(async () =>
                        {
                            var location = await lm.GetCurrentLocation(false);
                            // A null location leaves any earlier coordinates unchanged.
                            if (location != null)
                            {
                                vm.Latitude = location.Latitude;
                                vm.Longitude = location.Longitude;
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// For each dropdown with items, the first item marked IsDefault is written under the field
        /// name; fields with no default are left untouched.
        /// </summary>
        private void SetDropDownDefaultValues(Dictionary<string, FieldValueViewModel> valueMap, CalculatorContext context)
        {
            foreach (FieldValueViewModel value in valueMap.Values)
            {
                if (value.Field?.Items != null && value.Field.Type == FieldType.DropDown)
                {
                    foreach (ItemDef item in value.Field.Items)
                    {
                        if (item.IsDefault == true)
                        {
                            context.SetPlainData(value.Field.Name, item.Value);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one calculation per clearable field known to the engine that sets its value to an
        /// empty string. The root key itself and keys missing from the calculables are skipped.
        /// </summary>
        private List<DrabeRia.Calculator.Calculation> ClearSignatures(string rootKey)
        {
            var calculables = calculator.GetCalculables();
            var result = new List<DrabeRia.Calculator.Calculation>();
            foreach (var key in calculator.ClearableFields)
            {
                if (key != rootKey && calculables.ContainsKey(key))
                {
                    result.Add(new DrabeRia.Calculator.Calculation(calculables[key], "", new CalculationValue(""), ""));
                }
            }
            return result;
        }

        private bool CanProcess(IMobileCalculable target, int column = -1, int row = -1)
        {
            string calcName = GetCalcName(target, column, row);
            return calculator.CanRunFormula(calcName);
        }

        /// <summary>
        /// A cell of a non-table field with column above 0 is named "Name column row", for example
        /// "Parts 2 3". A column of 0 or -1, or a table field, gives the plain name.
        /// </summary>
        public string GetCalcName(IMobileCalculable target, int column = -1, int row = -1)
        {
            if (target is FieldValueViewModel && column > 0 && !(((FieldValueViewModel)target).Field is TableField))
            {
                return target.Name + " " + column + " " + row;
            }

            return target.Name;
        }

        /// <summary>
        /// Runs both at injection and in every new context, so each context gets all of the
        /// template's tables.
        /// </summary>
        private void LoadTables(CalculatorContext context)
        {
            foreach (FieldDef tableField in Template.Fields.Where(x => x.Type == FieldType.Table))
            {
                context.AddTable(tableField.ToTable());
            }
        }

        /// <summary>
        /// One IFormula can produce several FormulaData entries, so all of them are appended.
        /// </summary>
        private List<FormulaData> GetIFormulas()
        {
            var iFormulaFormulas = new List<FormulaData>();

            foreach (IFormula iFormula in Template.IFormulas) 
            {
                iFormulaFormulas.AddRange(iFormula.CreateFromIFormula());
            }

            return iFormulaFormulas;
        }

        /// <summary>
        /// A template with no auto tags yields an empty list; otherwise each tag produces exactly
        /// one formula.
        /// </summary>
        private List<FormulaData> GetAutoTagFormulas()
        {
            var autoTagFormulas = new List<FormulaData>();
            if (Template.AutoTags != null)
            {
                foreach (AutoTag tag in Template.AutoTags)
                {
                    autoTagFormulas.Add(tag.CreateFromAutoTag());
                }
            }
            return autoTagFormulas;
        }

        /// <summary>
        /// Table fields expand into one formula per cell. A field whose formula throws is logged
        /// and skipped, so the others are still built.
        /// </summary>
        private List<FormulaData> GetFieldValueCalcFormulas()
        {
            var results = new List<FormulaData>();

            foreach (FieldDef field in this.Template.Fields)
            {
                if (field.Type == FieldType.Table)
                {
                    results.AddRange(GetTableFieldValueFormulas(field));
                }
                else
                {
                    try 
                    {
                        results.Add(field.CreateFromFieldValue(this.GetFormValue(field)));
                    } 
                    catch (Exception e) 
                    {
                        Logger.LogFormException(this.Form.Id, $"AddFieldValueCalcsToFormulaMap fieldId={field.Id}", e);
                    }
                }
            }

            return results;
        }

        private FieldValueViewModel GetFormValue(FieldDef field)
        {
            var formValues = Form?.ValuesMap.Where(obj => obj.Value.Name == field.Name).Select(obj => obj.Value);
            // Values are matched by name; if two values share a name, SingleOrDefault throws, and
            // the callers catch and log it.
            return formValues?.SingleOrDefault();
        }

        /// <summary>
        /// The per-cell default values are rewritten before their formulas are built. A failing
        /// cell is logged with the table's id and skipped.
        /// </summary>
        private List<FormulaData> GetTableFieldValueFormulas(FieldDef field)
        {
            var results = new List<FormulaData>();

            foreach (TableField tableField in ((ViewModels.Field)field).GetTableFields())
            {
                try
                {
                    UpdateFormula(tableField);
                    results.Add(tableField.CreateFromFieldValue(this.GetFormValue(tableField)));
                }
                catch (Exception e)
                {
                    Logger.LogFormException(this.Form.Id, $"AddTableFieldValuesToFormulaMap fieldId={field.Id}", e);
                }
            }

            return results;
        }

        /// <summary>
        /// Replaces Row() with the 1-based row and Column() with the 1-based SortOrder, ignoring
        /// case. Example: row 0, SortOrder 2, "Row()*Column()" becomes "1*3". DefaultValue is
        /// rewritten in place, so a later call finds no placeholders left.
        /// </summary>
        private void UpdateFormula(TableField tableField)
        {
            string DEFAULT_VALUE = tableField.DefaultValue;

            if (DEFAULT_VALUE == null)
            {
                return;
            }

            if (DEFAULT_VALUE.IndexOf("Row()", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                int rowNum = tableField.Row + 1;
                DEFAULT_VALUE = Regex.Replace(DEFAULT_VALUE, @"Row\(\)", rowNum.ToString(), RegexOptions.IgnoreCase);
                tableField.DefaultValue = DEFAULT_VALUE;
            }

            if (DEFAULT_VALUE.IndexOf("Column()", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                int colNum = tableField.SortOrder + 1;
                DEFAULT_VALUE = Regex.Replace(DEFAULT_VALUE, @"Column\(\)", colNum.ToString(), RegexOptions.IgnoreCase);
                tableField.DefaultValue = DEFAULT_VALUE;
            }
        }

    }
}
