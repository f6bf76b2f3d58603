using Android.App;
using Android.Widget;
using System;
using System.Linq;
using Client.Core.ViewModels;
using Client.Core.ServiceAccessLayer;
using MiroLor.UI.Fragments;
using Android.OS;
using Client.Core.BusinessLayer;
using Android.Content.PM;

namespace MiroLor.UI.Controls.FieldView
{
    /// <summary>
    /// Determines a FieldView.DropDownField object for FieldType.DropDown.
    /// </summary>
	public class DropDownField : BaseTextField
	{
        /// <summary>
        /// The drop down dialog fragment - upon completion it is dismissed and set to null.
        /// </summary>
        private DialogAlertFragment dropdownDialog;

        /// <summary>
        /// The drop down adapter - upon completion is dismissed and set to null.
        /// </summary>
        private ArrayAdapter dropDownAdapter;

		public DropDownField(DataLayoutPosition position)
			: base(position)
		{

		}


		/// <summary>
		/// Opens a dialog with the current value and field name; the dialog writes the selection.
		/// </summary>
		protected override void view_Click(object sender, EventArgs e)
		{
			// Don't change anything if still loading.
			if (value.FieldState == FieldStates.Enabled)
			{
                base.view_Click(sender, e);

                var fragment = new DropDownDialogFragment();
                var fragmentArguments = new Bundle();
                fragmentArguments.PutString("VALUE", value.Value);
                fragmentArguments.PutString("FIELD_NAME", value.Field.Name);
                fragment.Arguments = fragmentArguments;
                FragmentManager fragmentManager = ((Activities.FormEditorActivity)_view.Context).FragmentManager;
                fragment.Show(fragmentManager, "Dropdown tag");
			}
		}

        /// <summary>
        /// Maps the shown display name back to the item's stored Value; if no item matches, the
        /// display text itself is sent and a warning is logged.
        /// </summary>
        private async void listview_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            string selectedValue = dropDownAdapter.GetItem(e.Position).ToString();

            // For Form name change, use the Item.Value
            var itemDef = field.Items.FirstOrDefault(x => x.DisplayName == selectedValue);

            if (itemDef != null)
            {
                selectedValue = itemDef.Value;
            }
            else
            {
                Logger.Log(LogLevel.Warning, "Couldn't get drop down value for " + selectedValue + " " + field.Id.ToString());
            }


            await value.SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(selectedValue));
            // Dismissed only after the value has been sent.
            dropdownDialog.Dismiss();
        }

        protected override void _view_ViewDetachedFromWindow(object sender, Android.Views.View.ViewDetachedFromWindowEventArgs e)
        {
            base._view_ViewDetachedFromWindow(sender, e);
            // Cleared so the detached field holds no dialog or adapter.
            dropDownAdapter = null;
            dropdownDialog = null;
        }
	}
}
