/*
 * Shows a database field as a text field. While the field is Enabled, a tap opens a
 * DatabaseFieldDialogFragment. Its bundle carries the field's filter, data source, display column,
 * name and current value. Any exception while building or showing the dialog is logged at Debug
 * level, and nothing else happens.
 */
using Android.App;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using System;
using Android.Widget;
using MiroLor.UI.Fragments;
using Android.OS;
using Client.Core.BusinessLayer;

namespace MiroLor.UI.Controls.FieldView
{
    /// <summary>
    /// Determines a FieldView.DatabaseField object for FieldType.Database.
    /// </summary>
	public class DatabaseField : BaseTextField
	{
        private const int cacheLimit = 500;

        public DatabaseField(DataLayoutPosition position)
			: base(position)
		{
		}
			
		protected override void view_Click(object sender, EventArgs e)
		{
			// Don't change anything if still loading.
			if (value.FieldState == FieldStates.Enabled)
			{
                try
                {
                    var fragment = new DatabaseFieldDialogFragment();
                    var fragmentArguments = new Bundle();
                    // The bundle key strings are the contract with DatabaseFieldDialogFragment,
                    // which has to read them back under the same names.
                    fragmentArguments.PutString("FILTER", DataLayoutPosition.FieldValue.Field.Filter);
                    fragmentArguments.PutString("DATA_SOURCE", DataLayoutPosition.FieldValue.Field.DataSource);
                    fragmentArguments.PutString("DISPLAY_COLUMN", DataLayoutPosition.FieldValue.Field.DisplayColumn);
                    fragmentArguments.PutString("VALUE", DataLayoutPosition.FieldValue.Value);
                    fragmentArguments.PutString("FIELD_NAME", DataLayoutPosition.FieldValue.Field.Name);
                    fragment.Arguments = fragmentArguments;
                    // The cast requires the view's Context to be a FormEditorActivity. Any other
                    // activity throws here, and the catch below logs the error instead of opening
                    // a dialog.
                    FragmentManager fragmentManager = ((Activities.FormEditorActivity)_view.Context).FragmentManager;
                    // The fragment is registered under this tag with the activity's
                    // FragmentManager.
                    fragment.Show(fragmentManager, "Database tag");
                }
                catch (Exception exc)
                {
                    Logger.Log(LogLevel.Debug, "Error in DatabaseField _view_Click: " + JargonManager.ExceptionToString(exc));
                }
				
			}
		}
	} 
}
