/*
 * Renders a database-backed field as text through TextMegaViewHelper. On click it opens a
 * DatabaseFieldDialogFragment, passing the field's filter, data source, display column, current
 * value and name as string arguments. A click while a fragment tagged "Database tag" is still
 * found adds no second dialog.
 */
using System;

using System.ComponentModel;

using System.Threading.Tasks;
using Android.Graphics;

using Client.Core.BusinessLayer;

using Client.Core.ViewModels;

using Android.App;
using Android.OS;
using Android.Content;
using Client.Core.ServiceAccessLayer;
using MiroLor.UI.Fragments;


namespace MiroLor.UI.Controls.FormView
{
    public static class DatabaseMegaViewHelper
    {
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
            try
            {
                // The fragment and bundle are built before the tag check, so a repeated click
                // creates them and then drops them unused.
                var frag = new DatabaseFieldDialogFragment();
                var bundle = new Bundle();
                bundle.PutString("FILTER", dp.value.Field.Filter);
                bundle.PutString("DATA_SOURCE", dp.value.Field.DataSource);
                bundle.PutString("DISPLAY_COLUMN", dp.value.Field.DisplayColumn);
                bundle.PutString("VALUE", dp.value.Value);
                bundle.PutString("FIELD_NAME", dp.value.Field.Name);
                frag.Arguments = bundle;

                // The view's Context must be an Activity; otherwise the cast throws and the error
                // is only logged.
                if (((Activity)megaView.Context).FragmentManager.FindFragmentByTag("Database tag") == null)
                {
                    var fragmentManager = ((Activity) megaView.Context).FragmentManager;
                    frag.Show(fragmentManager, "Database tag");
                }
            }
            catch (Exception e)
            {
                // Any failure, including null field data, is logged at Error level and the click
                // has no other effect.
                Logger.Log(LogLevel.Error, "Error in DatabaseField _view_Click: " + JargonManager.ExceptionToString(e));
            }
        }
    }
}
