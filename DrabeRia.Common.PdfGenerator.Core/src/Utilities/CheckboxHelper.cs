/*
 * Decides whether a form value marks a checkbox as ticked: a single checkbox reads its value as a
 * boolean, while a checkbox group treats the value as a semicolon-separated list and looks for one
 * item's value in it.
 */
using DrabeRia.Common.Contracts.Template.Dtos;
using DrabeRia.Common.Contracts.Template.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrabeRia.Common.PdfGenerator.Core.Utilities
{
    class CheckboxHelper
    {
        internal static bool IsChecked(ValueDto v, FieldDto field, Guid? itemId)
        {
            bool isCheckboxBoolChecked = false;

            // A CheckBox value that is not "true" or "false" falls through to the final false.
            if (v.Value != null && field.Type == FieldType.CheckBox && bool.TryParse(v.Value, out isCheckboxBoolChecked))
                return isCheckboxBoolChecked;

            if (v.Value != null && field.Type == FieldType.CheckBoxGroup)
            {
                var item = field.Items.FirstOrDefault(x => x.Id == itemId);
                var checkboxListValues = v.Value != null ? v.Value.Split(';').Select(x => x.Trim()).ToList() : new List<string>();

                return item != null ? checkboxListValues.Contains(item.Value.Trim()) : false;
            }

            return false;
        }
    }
}
