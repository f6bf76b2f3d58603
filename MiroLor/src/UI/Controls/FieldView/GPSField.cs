/*
 * Shows a GPS field as a text field with a button. A button tap while the field is Enabled takes
 * one of two paths. If the field requires a map image, the tap checks the GPS permission group and
 * opens a GPSFieldDialogFragment with the field name. Otherwise it hands the value, field and
 * context to GPSTextMegaViewHelper.ListViewClick. Activity results are ignored, and the button
 * caption depends on whether a value is present.
 */
using Android.App;
using MiroLor.UI.Controls.FormView;
using System;
using Android.Content;
using MiroLor.Common;
using View = Android.Views.View;
using MiroLor.UI.Activities;
using Client.Core.ViewModels;
using Client.Core.BusinessLayer;
using MiroLor.UI.Fragments;
using Android.OS;

namespace MiroLor.UI.Controls.FieldView
{
    /// <summary>
    /// Implements a GPS FieldView as a button in the single field view format.
    /// </summary>
	public class GPSField : BaseTextFieldWithButton
	{
        public GPSField(DataLayoutPosition position)
			: base(position)
		{
		}

        protected override void button_Click(object sender, EventArgs e)
		{
			// Don't change anything if still loading.
			if (value.FieldState == FieldStates.Enabled)
			{
                // prompt to take a photo of the surrounding area if required
                if (DataLayoutPosition.Field.RequireMapImage.HasValue &&
                    DataLayoutPosition.Field.RequireMapImage.Value)
                {
                    // If any permission in the GPS group is missing, the tap does nothing. This
                    // check only reads HasPermissions.
                    if (!AndroidPermissions.HasPermissions(GFApp.CurrentActivity, AndroidPermissions.GPSField_Group))
                        return;

                     var fragment = new GPSFieldDialogFragment();
                     var fragmentArguments = new Bundle();
                     fragmentArguments.PutString("FIELD_NAME", DataLayoutPosition.Field.Name);
                     fragment.Arguments = fragmentArguments;
                     // The activity cast requires _view to have an Activity as its Context.
                     fragment.Show(((Activity)_view.Context).FragmentManager, "GPSFieldDialogFragment");

                     return;
                }

				// This path runs when RequireMapImage is null or false.
				GPSTextMegaViewHelper.ListViewClick(this.value, this.field, this._view.Context);
			}
		}

        /// <summary>
        /// Activity results routed to this field are ignored.
        /// </summary>
        public override void HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
            
        }

        /// <summary>
        /// Caption shown when the field holds a value. The next method supplies the caption for an
        /// empty field.
        /// </summary>
        protected override string GetButtonTextWithValue()
        {
            return JargonManager.GPS_BUTTONHASVALUE;
        }

        protected override string GetButtonTextWithNoValue()
        {
            return JargonManager.GPS_BUTTONNOVALUE;
        }
    }
}
