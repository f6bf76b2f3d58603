/*
 * Contract for objects that have a Guid Id and carry a FormulaBag.
 */
using System;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    public interface IFormula
    {
        Guid Id { get; set; }

        FormulaBag Formulas { get; set; }
    }
}
