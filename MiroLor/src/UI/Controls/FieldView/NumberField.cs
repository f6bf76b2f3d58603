/*
 * Turns a text field into a number field by changing its editor's input rules after the base view
 * is built. If the field's Keyboard is "numeric" (in any case), the editor takes signed decimal
 * numbers through the numeric keyboard. Any other Keyboard, including null, keeps a text keyboard
 * and restricts typing with NumericFieldInputFilter.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Client.Core.ViewModels;
using MiroLor.UI.Controls.Validation;
using MiroLor.UI.Tools;
using System;

namespace MiroLor.UI.Controls.FieldView
{
	public class NumberField : TextField
	{
		public NumberField (DataLayoutPosition position)
			: base(position)
		{
		}

		protected override View CreateView (Context context, IAttributeSet attrs = null, int? defStyle = null)
		{
            // The as-cast assumes the base view is a FloatLabelEditText. Any other type leaves ft
            // null, and the next access throws.
            FloatLabelEditText ft = base.CreateView(context, attrs, defStyle) as FloatLabelEditText;

		    if (string.Equals(this.DataLayoutPosition.Field.Keyboard, "numeric", StringComparison.InvariantCultureIgnoreCase))
		    {
                ft.EditText.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal | Android.Text.InputTypes.NumberFlagSigned;
            }
		    else
		    {
                ft.EditText.InputType = Android.Text.InputTypes.ClassText;
                // SetFilters replaces the editor's whole filter list with this single filter.
                ft.EditText.SetFilters(new Android.Text.IInputFilter[] { new NumericFieldInputFilter() });
            }

			return ft;
		}            
	}
}
