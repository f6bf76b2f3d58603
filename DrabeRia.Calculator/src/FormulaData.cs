/*
 * One node of the formula dependency graph: a formula and its format, the references it depends
 * on, the nodes that depend on it, and the target and property it belongs to.
 */
using System;
using System.Collections.Generic;

namespace DrabeRia.Calculator
{
    public class FormulaData
    {
        public string Id { get; set; }
        public string PropertyName { get; set; }
        public string Formula { get; set; }
        public string Format { get; set; }
        public List<Dependency> DependsOn { get; set; }
        public List<FormulaData> IsDependedOnBy { get; set; } = new List<FormulaData>();
        public List<FormulaData> FormulaList { get; set; }
        public bool ClearOnChange { get; set; }
        public ICalculable Target { get; set; }

        public string TargetId
        {
            get
            {
                // A blank PropertyName marks a field-value formula, which is keyed by Id. Any
                // other formula is keyed by target name plus property, so Target "Total" with
                // PropertyName "Visible" gives "Total_Visible".
                if (!IsFieldValueCalculation)
                {
                    return Target.Name + "_" + PropertyName;
                }
                return Id;
            }
        }

        public bool IsFieldValueCalculation
        {
            get
            {
                return String.IsNullOrWhiteSpace(PropertyName);
            }
        }
    }
}
