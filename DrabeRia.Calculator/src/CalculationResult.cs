/*
 * Bundles the Calculation records and FormulaError entries from one run; a null list argument is
 * replaced by an empty list, so callers can enumerate both without null checks.
 */
using System.Collections.Generic;

namespace DrabeRia.Calculator
{
    public class CalculationResult
    {
        public List<Calculation> Calculations { get; }
        public List<FormulaError> FormulaErrors { get; }
        public CalculationResult(List<Calculation> calculations = null, List<FormulaError> formulaErrors = null)
        {
            Calculations = calculations != null ? calculations : new List<Calculation>();
            FormulaErrors = formulaErrors != null ? formulaErrors : new List<FormulaError>();
        }
    }
}
