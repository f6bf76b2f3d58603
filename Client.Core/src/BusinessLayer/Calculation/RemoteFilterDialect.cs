/*
 * A dialect for remote filters that puts the comparison and logic operators =, <>, like, and and
 * or, backed by RemoteFilterFunctions, in front of the mobile dialect.
 */
using Client.Core.BusinessLayer.DataSources;
using DrabeRia.Calculator;
using DrabeRia.Common.Contracts.Shared.Types;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Client.Core.BusinessLayer.Calculation
{
    public class RemoteFilterDialect : MobileFunctionDialect
    {
        /// <summary>
        /// A separate table from the one in MobileFunctionDialect, which this class cannot see. The
        /// base constructor runs first and registers the template's named functions.
        /// </summary>
        Dictionary<string, Func<IFunctionArguments, CalculatorContext, Task<ICalculationValue>>> AllFuncs { get; }
        public RemoteFilterDialect(TemplateDef template) : base(template)
        {
            AllFuncs = new Dictionary<string, Func<IFunctionArguments, CalculatorContext, Task<ICalculationValue>>>()
            {
                {"=" ,RemoteFilterFunctions.eq},
                {"<>" ,RemoteFilterFunctions.ne},
                {"like" ,RemoteFilterFunctions.like},
                {"and" ,RemoteFilterFunctions.and},
                {"or" ,RemoteFilterFunctions.or}
            };
        }
        /// <summary>
        /// Names are matched in three stages: this table of operators first, then the mobile
        /// functions, then FunctionDialect. For example, "LIKE" becomes RemoteFilterFunctions.like.
        /// </summary>
        public override Func<IFunctionArguments, CalculatorContext, Task<ICalculationValue>> GetFunc(string name)
        {
            if (!AllFuncs.ContainsKey(name.ToLower()))
                return base.GetFunc(name);
            else
                return AllFuncs[name.ToLower()];
        }
    }
}
