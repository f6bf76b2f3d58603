/*
 * Builds FormulaData entries for the calculator from three sources: a formula container, an auto
 * tag or a field definition. Each entry sets the target that the calculation writes to.
 */
using System.Collections.Generic;
using Client.Core.ViewModels;
using Client.Core.ViewModels.Helpers;
using DrabeRia.Calculator;
using DrabeRia.Common.Contracts.Shared.Types;

namespace Client.Core.BusinessLayer.Calculation
{
    public static class FormulaDataExtensions
    {
        /// <summary>
        /// Makes one FormulaData per entry in container.Formulas. The id has the form "{container
        /// id}_{key}", and the target is the container's calculable with no parent. The container
        /// must be an IMobileCalculable.
        /// </summary>
        public static List<FormulaData> CreateFromIFormula(this IFormula container)
        {
            var listOfReturns = new List<FormulaData>();
            foreach (var entry in container.Formulas)
            {
                try
                {
                    listOfReturns.Add(new FormulaData
                    {
                        Id = $"{container.Id}_{entry.Key}",                        
                        PropertyName = entry.Key,                        
                        Format = "",
                        Formula = entry.Value,            
                        Target = (container as IMobileCalculable).GetCalculable(null)
                    });
                }
                catch (System.Exception ex)
                {
                    // The exception is not rethrown. Its Data gets the formula and the container
                    // id, the entry is left out of the list, and the loop moves on to the next
                    // entry.
                    ex.Data.Add("Formula", entry.Value);
                    ex.Data.Add("ContainerId", container.Id);
                }
            }
            return listOfReturns;
        }

        /// <summary>
        /// The target is a new calculator Field named after the tag id and carrying the tag's
        /// formula. PropertyName is the fixed value "AutoTag".
        /// </summary>
        public static FormulaData CreateFromAutoTag(this AutoTag autoTag) =>
            new FormulaData
            {
                Id = autoTag.Id.ToString(),
                PropertyName = "AutoTag",
                Formula = autoTag.Formula,
                Target = new DrabeRia.Calculator.Field
                {
                    Name = autoTag.Id.ToString(),
                    Formula = autoTag.Formula
                }
            };

        /// <summary>
        /// The field's DefaultValue becomes the formula. For a TableField, the parent table's name
        /// is passed to GetCalculable, and for any other field the parent is null.
        /// </summary>
        public static FormulaData CreateFromFieldValue(this DrabeRia.Common.Contracts.Shared.Types.FieldDef field, Client.Core.ViewModels.FieldValueViewModel target)
        {
            string parent = null;

            if (field is TableField)
            {                
                parent = (field as TableField)?.Parent.Name;                
            }
                       
            // ClearOnChange is false when ClearOnFieldChange is unset. The target is null when no
            // view model is given.
            return new FormulaData
            {                
                Id = field.Name,
                ClearOnChange = field.ClearOnFieldChange ?? false,
                PropertyName = "",
                Format = field.Formatting,
                Formula = field.DefaultValue,
                Target = target?.GetCalculable(parent)
            };
        }
    }
}
