/*
 * Makes a file-attachment field draw and refresh exactly like a text field, because drawing and
 * both update handlers pass their arguments unchanged to TextMegaViewHelper and return its result.
 * Only a click behaves differently: it opens the file-attachment screen for the tapped field's
 * value.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using Android.Content;
using MiroLor.UI.Activities;
using Android.Graphics;
using Android.Text;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using Client.Core.ServiceAccessLayer;

namespace MiroLor.UI.Controls.FormView
{
    public class FileAttachmentTextMegaViewHelper
    {
        static FieldValueViewModel fieldValue;
        static Context context;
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

        public static void Click(MegaView megaView, DrawPosition dp)
        {
            fieldValue = dp.value;
            context = megaView.Context;
            // Navigation is sent to a worker thread instead of running on the thread that
            // delivered the click. The lambda reads the static fieldValue at the moment it runs,
            // not the value captured at the click.
            Threads.InvokeToWorkerThread(() =>
            {
                Services.Get<NavigationManager>().NavigateToFileAttachments(fieldValue);
            });
        }
    }
}
