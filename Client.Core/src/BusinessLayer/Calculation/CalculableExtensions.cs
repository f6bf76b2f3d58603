/*
 * Converts a mobile calculable object into a calculator Field so the calculation engine can
 * evaluate it. Field value view models contribute their field definition, while other calculables
 * contribute only a name. Every result keeps the source object under
 * ORIGINAL_TARGET_CALCULABLE_FIELD.
 */
using DrabeRia.Calculator;
using System;
using System.Collections.Generic;
using Client.Core.ViewModels;
using DrabeRia.Common.Contracts.Shared.Types;
using Client.Core.ViewModels.Helpers;
using Field = DrabeRia.Calculator.Field;

namespace Client.Core.BusinessLayer.Calculation
{
    public static class CalculableExtensions
    {
        /// <summary>
        /// parentTableName is stored on the field unchanged for every kind of input, null included.
        /// </summary>
        public static ICalculable GetCalculable(this IMobileCalculable mobileCalculable, string parentTableName = null)
        {
            if (mobileCalculable == null)
            {
                throw new ArgumentNullException(nameof(mobileCalculable));
            }

            var field = new Field();

            // This check runs before the IFormula check, so a view model takes this branch even if
            // it also implements IFormula.
            if (mobileCalculable is FieldValueViewModel)
            {
                var fieldValue = mobileCalculable as FieldValueViewModel;
                field.Id = fieldValue.Field.Id;
                // The field's default value serves as its formula.
                field.Formula = fieldValue.Field.DefaultValue;
                field.Name = fieldValue.Field.Name;
                field.AllowOverride = fieldValue.Field.AllowOverride;
                // On evaluation errors, checkboxes fall back to "false" and every other field type
                // to an empty string.
                field.DefaultValueOnError = fieldValue.Field.Type == FieldType.CheckBox ? "false" : string.Empty;
                field.Properties = new Dictionary<string, object>() { { "FIELD_TYPE", fieldValue.Field.Type }, { "ORIGINAL_TARGET_CALCULABLE_FIELD", mobileCalculable }, { "DATE_TIME_FORMAT", fieldValue.Field.DateTimeFormat.FixFormat() } };
            }
            else
            {
                //Here we are dealing with page or session
                if (mobileCalculable is IFormula)
                {
                    // Formulas are named by their Id rather than by a Name.
                    field.Name = ((IFormula)mobileCalculable).Id.ToString();
                    field.Properties = new Dictionary<string, object>() { { "ORIGINAL_TARGET_CALCULABLE_FIELD", mobileCalculable } };
                }
                else
                {
                    field.Name = mobileCalculable.Name;
                    field.Properties = new Dictionary<string, object>() { { "ORIGINAL_TARGET_CALCULABLE_FIELD", mobileCalculable } };
                }
            }

            field.ParentTableName = parentTableName;
            return field;
        }
    }
} // CalculableExtensions
