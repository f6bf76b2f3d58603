/*
 * Renders and refreshes an auto-number field exactly like a text field by passing drawing and both
 * update handlers to TextMegaViewHelper; only a click differs, asking the field's value model to
 * generate a number. The class holds no state, so its methods can be called in any order.
 */
using System;

using System.ComponentModel;

using System.Threading.Tasks;
using Android.Graphics;


using Client.Core.BusinessLayer;
using Client.Core.ViewModels;

using Android.App;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace MiroLor.UI.Controls.FormView
{
	public static class AutoNumberMegaViewHelper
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
		/// dp.value must be non-null; nothing here catches the exception a null value would raise,
		/// and no redraw is requested.
		/// </summary>
		public static void Click(MegaView megaView, DrawPosition dp)
		{
            dp.value.GenerateAutoNumber();
        }
	}
}
