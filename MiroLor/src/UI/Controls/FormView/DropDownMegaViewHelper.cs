/*
 * Renders a drop-down field as text through TextMegaViewHelper and, on click, opens a
 * DropDownDialogFragment tagged "Dropdown tag". Listener links that dialog to the field. Once
 * Value is set, its handlers for text changes, the clear button and list item clicks each send a
 * result to the field's calculation through SendToCalc. An item click finds the dialog by the same
 * tag to dismiss it, so both sides must use that exact tag.
 */
using System;
using System.Linq;


using System.ComponentModel;

using System.Threading.Tasks;
using Android.Graphics;

using Client.Core.BusinessLayer;

using Client.Core.ViewModels;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.OS;
using Android.App;
using Client.Core.ServiceAccessLayer;
using DrabeRia.Common.Contracts.Shared.Types;
using MiroLor.UI.Fragments;

namespace MiroLor.UI.Controls.FormView
{
    public static class DropDownMegaViewHelper
    {
        public class Listener
        {
            public FieldValueViewModel Value { get; set; }

            public async void DoTextChanged (object sender, TextChangedEventArgs args)
            {
                await Value.SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(((TextView)sender).Text));
            }

            public async void DoClear(object sender, DialogClickEventArgs args)
            {
                // Clearing sends an empty string, not null, to the calculation.
                await Value.SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(""));
            }

            public async void DoItemClick (object sender, AdapterView.ItemClickEventArgs args)
            {
                var lv = (ListView)sender;
                var dropDownDialog = ((Activity)lv.Context).FragmentManager.FindFragmentByTag("Dropdown tag") as DialogAlertFragment;
                // The list shows display names, so the tapped row's text is mapped back to the
                // matching item's stored Value, e.g. a row showing "Large" sends that item's
                // Value.
                var selectedValue = lv.Adapter.GetItem(args.Position).ToString();

                var item = Value.Field.Items.FirstOrDefault(x => x.DisplayName == selectedValue);
                if (item != null)
                {
                    selectedValue = item.Value;
                }
                else
                {
                    // With no matching display name, the displayed text itself is sent after a
                    // warning that names the field id.
                    Logger.Log(LogLevel.Warning, "Couldn't get drop down value for " + selectedValue + " " + Value.Field.Id);
                }
                await Value.SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(selectedValue));

                // The dialog is dismissed only after the value has been sent.
                dropDownDialog.Dialog.Dismiss();
            }
        }

        public static void Draw(MegaView mv, DrawPosition dp, Canvas c)
        {
            TextMegaViewHelper.Draw(mv, dp, c);
        }

        public static async Task<bool> PositionUpdateHandler(System.WeakReference<MegaView> megaView, FieldPositionViewModel position, DrawPosition dp, PropertyChangedEventArgs e)
        {
            return await TextMegaViewHelper.PositionUpdateHandler(megaView, position, dp, e);
        }

        public static async Task<bool> ValueUpdateHandler(System.WeakReference<MegaView> megaView, FieldValueViewModel value, DrawPosition dp, PropertyChangedEventArgs e)
        {
            return await TextMegaViewHelper.ValueUpdateHandler(megaView, value, dp, e);
        }

        public static void Click(MegaView megaView, DrawPosition dp)
        {
            var frag = new DropDownDialogFragment();
            var bundle = new Bundle();
            bundle.PutString("VALUE", dp.value.Value);
            bundle.PutString("FIELD_NAME", dp.value.Field.Name);
            frag.Arguments = bundle;

            // A second click while the tagged dialog is attached shows nothing new.
            if (((Activity)megaView.Context).FragmentManager.FindFragmentByTag("Dropdown tag") == null)
            {
                var fragmentManager = ((Activity) megaView.Context).FragmentManager;
                frag.Show(fragmentManager, "Dropdown tag");
            }
        }
    }
}
