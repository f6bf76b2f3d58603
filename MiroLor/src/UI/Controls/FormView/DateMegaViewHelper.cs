/*
 * Renders a date field as text through TextMegaViewHelper. A click either stamps the current time
 * or opens a date picker fragment, depending on the field's UseCurrent setting and whether a value
 * already exists. Clicks on a field whose state is not Enabled do nothing.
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
using Android.Views;
using Android.Widget;
using MiroLor.UI.Fragments;

namespace MiroLor.UI.Controls.FormView
{
    public static class DateMegaViewHelper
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
        /// async void cannot be awaited by callers, so every exception, including one from the
        /// awaited SetDateValue, is caught and logged here.
        /// </summary>
        public static async void Click(MegaView megaView, DrawPosition dp)
        {
            try
            {
                if (dp.position.FieldValue.FieldState == FieldStates.Enabled)
                {
                    var useTodayButton = dp.position.Field.UseCurrent;
                    // UseCurrent is nullable and only true counts. With UseCurrent true and an
                    // empty value the click sets now; once a value exists, the same click opens
                    // the picker.
                    if (useTodayButton == true && dp.value.Value == null)
                    {
                        await dp.value.SetDateValue(DateTimeOffset.Now);
                    }
                    else if (((Activity)megaView.Context).FragmentManager.FindFragmentByTag("DateFieldFragment") == null)
                    {
                        // Shown only while no fragment tagged "DateFieldFragment" is attached, so
                        // repeated taps don't stack pickers.
                        DateFieldFragment.NewInstance(dp.value)
                            .Show(((Activity) megaView.Context).FragmentManager, "DateFieldFragment");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }
    }
}
