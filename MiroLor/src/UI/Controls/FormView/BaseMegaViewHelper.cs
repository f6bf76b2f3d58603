/*
 * Shared base behaviour for field views. Draw fills the field's rectangle with the background
 * paint only while the field is enabled. PositionUpdateHandler rebuilds that paint from the
 * position's colour string and sets visibility, returning whether the colour changed.
 */
using Android.Graphics;
using Android.Views;
using Client.Core.ViewModels;
using MiroLor.UI.Helpers;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace MiroLor.UI.Controls.FormView
{
    public static class BaseMegaViewHelper
    {
        public static void Draw(MegaView mv, DrawPosition dp, Canvas c)
        {
            // Draw Background Color
            if (dp.value.FieldState == FieldStates.Enabled)
            {
                // Drawing is relative to the view's origin, so only width and height matter: l=10,
                // r=110 gives a 100-wide rectangle.
                c.DrawRect(0, 0, dp.r - dp.l, dp.b - dp.t, dp.bgPaint);
            }
        }

        public static async Task<bool> PositionUpdateHandler(WeakReference<MegaView> megaView, FieldPositionViewModel position, DrawPosition dp, PropertyChangedEventArgs e)
        {
            bool ret = false;
            // Created once, then reused; later updates only reset its colour and style.
            if (dp.bgPaint == null)
            {
                dp.bgPaint = new Paint();
            }

            Color newBgColor = BaseMegaViewHelper.GetBackgroundColor(position.BackgroundColor);
            // A repeated update with the same colour leaves ret false.
            if (dp.bgColor != newBgColor)
            {
                dp.bgColor = newBgColor;
                ret = true;
            }
            dp.bgPaint.Color = dp.bgColor;
            dp.bgPaint.SetStyle(Paint.Style.Fill);


            //set the transparency color paint
            if (dp.fgPaint != null)
            {
                dp.fgPaint = new Paint();
            }


            //do not show if it is hidden
            if (e == null || e.PropertyName == "Hidden")
            {
                // A null event means a full refresh; otherwise only a "Hidden" change touches
                // visibility, and a null Hidden counts as visible.
                dp.Visibility = position.Hidden == true ? ViewStates.Invisible : ViewStates.Visible;
            }

            return ret;
        }

        public static Color GetBackgroundColor(string colorString)
        {
            return ColorHelper.HexStringToColor(colorString, 179);
        }

        public static async Task<bool> ValueUpdateHandler(WeakReference<MegaView> megaView, FieldValueViewModel value, DrawPosition dp, PropertyChangedEventArgs e)
        {
            // The base has nothing to update for a value change, yet always reports true.
            return true;
        }

    }
}
