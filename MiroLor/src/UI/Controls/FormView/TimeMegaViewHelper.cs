/*
 * Handles a time field on the form canvas. Drawing and both update handlers forward to
 * TextMegaViewHelper, so a time is laid out and drawn the same way text is. A click acts only when
 * the field is enabled. If the field is set to use the current time and has no value yet, it is
 * filled with the current time at once. Otherwise a TimeFieldFragment is shown for the value.
 */
using System.ComponentModel;
using Android.Graphics;
using Android.Views;
using System.Threading.Tasks;
using DrabeRia.Common.Contracts.Shared.Types;
using Client.Core.ViewModels;
using Android.Text;
using Android.Text.Style;
using Android.Text.Method;
using Client.Core.ViewModels.Helpers;
using MiroLor.UI.Fragments;
using System;
using Android.App;
using Android.Widget;
using Android.Util;


namespace MiroLor.UI.Controls.FormView
{
    public static class TimeMegaViewHelper
    {
        public static void Draw(MegaView mv, DrawPosition dp, Canvas c)
        {
            TextMegaViewHelper.Draw(mv, dp, c);
        }

        public static async Task<bool> PositionUpdateHandler(WeakReference<MegaView> megaView, FieldPositionViewModel position, DrawPosition dp, PropertyChangedEventArgs e)
        {
            return await TextMegaViewHelper.PositionUpdateHandler(megaView, position, dp, e);
        }

        public static async Task<bool> ValueUpdateHandler(WeakReference<MegaView> megaView, FieldValueViewModel value, DrawPosition dp, PropertyChangedEventArgs e)
        {
            return await TextMegaViewHelper.ValueUpdateHandler(megaView, value, dp, e);
        }

        /// <summary>
        /// Because the method is async void, failures from SetDateValue or from showing the
        /// fragment are caught and logged here, since no caller can await them.
        /// </summary>
        public static async void Click(MegaView megaView, DrawPosition dp)
        {
            try
            {
                if (dp.position.FieldValue.FieldState == FieldStates.Enabled)
                {
                    // UseCurrent is compared with true, so a null counts as false. Once a value
                    // exists, later clicks open the fragment instead of overwriting it.
                    if (dp.position.Field.UseCurrent == true && dp.value.Value == null)
                    {
                        await dp.value.SetDateValue(DateTimeOffset.Now);
                    }
                    else
                    {
                        // megaView.Context is cast to Activity to reach its FragmentManager.
                        var activity = (Activity)megaView.Context;
                        var fragmentTag = "TimeFieldFragment";

                        // The tag lookup stops a repeated tap from opening a second fragment while
                        // one with this tag is already present.
                        if (activity.FragmentManager.FindFragmentByTag(fragmentTag) == null)
                            TimeFieldFragment.NewInstance(dp.value).Show(activity.FragmentManager, fragmentTag);
                    }
                }
            }
            catch (Exception ex)
            {
                Client.Core.ServiceAccessLayer.Logger.LogException(ex);
            }
        }
    }
}
