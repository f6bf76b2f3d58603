/*
 * Adds the mobile functions (now2, isingroup, gps, autonumber and database) to the base
 * FunctionDialect. It also registers each named function from the template. GetFunc matches a name
 * without regard to case in this class's own table first, then asks the base dialect.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Client.Core.BusinessLayer.DataSources;
using DrabeRia.Calculator;
using NamedFunction = DrabeRia.Calculator.NamedFunction;
using DrabeRia.Common.Contracts.Shared.Types;
using System.Linq;
using Client.Core.ViewModels.Helpers;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.WebServices;


namespace Client.Core.BusinessLayer.Calculation
{
    public class MobileFunctionDialect : FunctionDialect
    {
        /// <summary>
        /// Keys must be lowercase, because GetFunc lowercases the name before looking it up.
        /// </summary>
        Dictionary<string, Func<IFunctionArguments, CalculatorContext, Task<ICalculationValue>>> AllFuncs { get; }
        public MobileFunctionDialect(TemplateDef template) : base()
        {            
            AllFuncs = new Dictionary<string, Func<IFunctionArguments, CalculatorContext, Task<ICalculationValue>>>()
            {
                { "now2", Now2 },
                { "isingroup",DatabaseFunctions.IsInGroup },
                { "gps",DatabaseFunctions.GPS },
                { "autonumber",  DatabaseFunctions.AutoNumber },                                       
                { "database", DatabaseFunctions.Database }                
            };

            // Each named function in the template is registered with its name, its definition and
            // the names of its arguments, in order.
            if (template?.NamedFunctions != null)
            {
                foreach (var namedFunction in template.NamedFunctions)
                {
                    AddNamedFunc(new NamedFunction
                    {
                        Name = namedFunction.Name,
                        ArgumentNames = namedFunction.Arguments.Select(x => x.Name).ToArray(),
                        Definition = namedFunction.Definition
                    });
                }
            }
        }

        /// <summary>
        /// For example, "GPS" becomes "gps" and is found here. A name not in this table goes to the
        /// base dialect, so these names take the place of any base function with the same name.
        /// </summary>
        public override Func<IFunctionArguments, CalculatorContext, Task<ICalculationValue>> GetFunc(string name)
        {
            if (!AllFuncs.ContainsKey(name.ToLower()))
                return base.GetFunc(name);
            else
                return AllFuncs[name.ToLower()];
        }

        private static Task<ICalculationValue> Now2(IFunctionArguments ops, CalculatorContext context)
        {

            // Falls back to default formatting if the current field has no DATE_TIME_FORMAT property.
            var format = context.CurrentField.Properties.ContainsKey("DATE_TIME_FORMAT") ? (string)context.CurrentField.Properties["DATE_TIME_FORMAT"] : null;
            // Uses the current field's DATE_TIME_FORMAT property as the format when it has one.
            // DateValue carries the same instant as a DateTime alongside the text.
            ICalculationValue result = new CalculationValue(format == null ? context.Now.ToString() : context.Now.ToString(format)) { DateValue = context.Now };
            // The work is synchronous, so the value is wrapped in a completed task.
            return Task.FromResult(result);
        }       

    }
}
