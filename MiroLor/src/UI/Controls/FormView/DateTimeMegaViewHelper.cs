/*
 * Date-time fields draw and handle position and value updates exactly as text fields do, by
 * passing each call to TextMegaViewHelper. Only a tap behaves differently. On an enabled field it
 * either stores the current moment or opens the date-time picker fragment, and any exception is
 * logged instead of escaping.
 */
using System;

using System.ComponentModel;

using System.Threading.Tasks;
using Android.Graphics;

using Client.Core.ServiceAccessLayer;
using Client.Core.BusinessLayer;

using Client.Core.ViewModels;
using Client.Core.ViewModels.Helpers;


using Android.App;
using MiroLor.UI.Fragments;

namespace MiroLor.UI.Controls.FormView
{
    public static class DateTimeMegaViewHelper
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

        /// <summary>
        /// Same flow as the date field, but it uses its own picker fragment and tag.
        /// </summary>
        public static async void Click(MegaView megaView, DrawPosition dp)
        {
            try
            {
                // A tap on a field in any state other than Enabled does nothing.
                if (dp.position.FieldValue.FieldState == FieldStates.Enabled)
                {
                    // Only a UseCurrent value equal to true takes the current-moment shortcut.
                    var useTodayButton = dp.position.Field.UseCurrent;
                    // On an empty field with UseCurrent set, the first tap stores the current
                    // moment instead of showing the picker.
                    if (useTodayButton == true && dp.value.Value == null)
                    {
                        await dp.value.SetDateValue(DateTimeOffset.Now);
                    }
                    else if (((Activity)megaView.Context).FragmentManager.FindFragmentByTag("DateTimeFieldFragment") == null)
                    {
                        // The picker is shown only when no fragment with this tag exists, so
                        // repeated taps do not open a second picker.
                        DateTimeFieldFragment.NewInstance(dp.value)
                            .Show(((Activity) megaView.Context).FragmentManager, "DateTimeFieldFragment");
                    }
                }
            }
            catch (Exception e)
            {
                // Failures, including an InvalidCastException when the view's Context is not an
                // Activity, are logged and not rethrown.
                Logger.LogException(e);
            }
        }
    }
}
