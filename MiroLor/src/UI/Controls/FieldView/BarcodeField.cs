/*
 * A text field with a button that launches a barcode scanning activity. The button does something
 * only when the field is enabled, the layout list is still held and the barcode permission group
 * is granted. It then collects the barcode fields for this position from the layout list,
 * serializes them to JSON and starts the scan activity for a result, beginning at index 0. The
 * result comes back through HandleActivityResult and is handed, with the hosting activity, to
 * BarcodeHelper. Detaching the view from its window drops the layout list, and after that button
 * clicks do nothing.
 */
using System;
using MiroLor.Common;
using MiroLor.UI.Adapters;
using MiroLor.UI.Helpers;
using MiroLor.UI.Activities;
using System.Collections.Generic;
using Client.Core.BusinessLayer;
using Client.Core.ServiceAccessLayer;
using Android.Views;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using Newtonsoft.Json;

namespace MiroLor.UI.Controls.FieldView
{
    public class BarcodeField : BaseTextFieldWithButton
    {
        /// <summary>
        /// Layout list given at construction. It is set to null on detach, which makes button_Click
        /// return early.
        /// </summary>
        IList<DataLayoutPositionOrSection> _dataLayoutPositionOrSections;

        public BarcodeField(DataLayoutPosition position, IList<DataLayoutPositionOrSection> dataLayoutPositionOrSections) : base(position)
        {
            _dataLayoutPositionOrSections = dataLayoutPositionOrSections;
        }

        protected override async void button_Click(object sender, EventArgs e)
        {
            if (value.FieldState != Client.Core.ViewModels.FieldStates.Enabled)
                return;

            if (_dataLayoutPositionOrSections == null)
                return;

            try
            {
                // When HasPermissions returns false, nothing is started.
                if (MiroLor.Common.AndroidPermissions.HasPermissions((GFApp.CurrentActivity), AndroidPermissions.BarcodeActivity_Group, 2, true))
                {
                    var barcodeFields = BarcodeHelper.GetBarcodeFields(DataLayoutPosition, _dataLayoutPositionOrSections);
                    var barcodeFieldsJson = JsonConvert.SerializeObject(barcodeFields);

                    // "flow scanning"
                    var activityHandler = new ActivityRouter(_view.Context, MiroLor.Activities.BarcodeScan);
                    activityHandler.Intent.PutExtra("MiroLor.Fields", barcodeFieldsJson);
                    // Scanning starts at the first entry of the serialized field list.
                    activityHandler.Intent.PutExtra("MiroLor.CurrentFieldIndex", 0);
                    // HandleActivityResult checks neither this request code nor resultCode, and
                    // passes data on unchanged.
                    activityHandler.StartForResult(BarcodeScanFragmentActivity.BARCODE_SCAN_REQUEST_CODE);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the permission check, serialization or starting the activity are
                // logged and not rethrown. Because the method is async void, no caller could
                // observe them.
                Logger.LogException(ex);
            }
        }

        public override async void HandleActivityResult(int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
        {
            try
            {
                // _view.Context is cast to Activity, so the view must sit in an Activity context
                // for this to succeed.
                await BarcodeHelper.ActivityResultFunc((Android.App.Activity)_view.Context, data);
            }
            catch(Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        protected override string GetButtonTextWithValue()
        {
            return JargonManager.BARCODE_BUTTONHASVALUE;
        }

        protected override string GetButtonTextWithNoValue()
        {
            return JargonManager.BARCODE_BUTTONNOVALUE;
        }

        protected override void _view_ViewDetachedFromWindow(object sender, View.ViewDetachedFromWindowEventArgs e)
        {
            _dataLayoutPositionOrSections = null;

            base._view_ViewDetachedFromWindow(sender, e);
        }
    }
}
