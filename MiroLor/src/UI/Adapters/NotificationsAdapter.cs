/*
 * Shows notification view models in an ArrayAdapter by wrapping each one in a Java object, because
 * the base adapter is given a list of Java.Lang.Object. New rows are inflated, given the shared
 * touch listener and shifted left, then bound with time and message text on every GetView. Taps
 * are resolved by DoTap, which takes a row view and a motion event and hit-tests the message and
 * remove views by their on-screen rectangles. A hit on the message selects the notification, and a
 * hit on the remove view removes it asynchronously. UpdateList replaces the adapter's contents on
 * the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using Java.Lang;
using Exception = System.Exception;
using Object = Java.Lang.Object;
using static Client.Core.Helpers.Services;

namespace MiroLor.UI.Adapters
{
    public class NotificationsAdapter : ArrayAdapter
    {
        public View.IOnTouchListener TouchListener { get; set; }

        /// <summary>
        /// Java-side wrapper so a view model can be stored both as an ArrayAdapter item and as a
        /// view Tag.
        /// </summary>
        public class NotificationVMWrapper : Object
        {
            public NotificationViewModel Model { get; set; }
        }

        /// <summary>
        /// The list passed to the constructor is kept as given; taps look up the adapter's items. UpdateList
        /// refreshes only the wrapped copy held by the adapter, so after an update this list can
        /// differ from what is shown.
        /// </summary>
        IList<NotificationViewModel> items;

        public NotificationsAdapter(Context context, int textViewResourceId, IList<NotificationViewModel> items) : base(context, textViewResourceId, items.Select(x => new NotificationVMWrapper { Model = x }).ToList<Object>())
        {
            this.items = items;
        }

        /// <summary>
        /// The sender's Tag holds the row position set in GetView, which is resolved through
        /// GetItem against the adapter's current wrapped list, not the items field.
        /// </summary>
        void NotificationsAdapterText_Click(object sender, EventArgs e)
        {
            var pos = (int)((TextView)sender).Tag;

            (GetItem(pos) as NotificationVMWrapper).Model.Select();
        }

        /// <summary>
        /// Declared async void so it can serve as a handler; nothing awaits it, so exceptions from
        /// Remove are caught and logged here. The sender's Tag is the wrapper set in GetView.
        /// </summary>
        async void NotificationsAdapter_RemoveClick(object sender, EventArgs e)
        {
            try
            {
                await (((sender as TextView).Tag as NotificationVMWrapper).Model.Remove());
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (convertView == null)
            {
                // Only newly inflated rows get the touch listener and the initial offset; a
                // recycled row keeps what it was given when first inflated.
                convertView = LayoutInflater.FromContext(Context).Inflate(Resource.Layout.lvitem_NotificationsListRow, null);

                if(TouchListener != null)
                    convertView.SetOnTouchListener(TouchListener);

                // Move the view off screen instead of using visibility flags for the
                // slide in/out animation.
                convertView.TranslationX = -TypedValue.ApplyDimension(ComplexUnitType.Dip, 100, Context.Resources.DisplayMetrics);
            }

            var vm = GetItem(position) as NotificationVMWrapper;

            convertView.FindViewById<TextView>(Resource.Id.notificationTime).Text = vm.Model.TimeSinceNotification;

            var notificationItem = convertView.FindViewById<TextView>(Resource.Id.notificationMessage);
            notificationItem.Text = vm.Model.Message;
            // The message view carries its position while the remove button carries the wrapper
            // itself, and the two handlers read these Tags accordingly.
            notificationItem.Tag = position;

            var removeButton = convertView.FindViewById<TextView>(Resource.Id.removeNotification);
            removeButton.Tag = vm;

            return convertView;
        }

        /// <summary>
        /// RawX and RawY are compared against each view's global visible rectangle. The message
        /// view is checked first and wins if both contain the point, and a point inside neither
        /// view does nothing.
        /// </summary>
        public void DoTap(View listItem, MotionEvent mev)
        {
            var rect = new Android.Graphics.Rect();

            var item = listItem.FindViewById<TextView>(Resource.Id.notificationMessage);
            if(item == null)
                return;

            item.GetGlobalVisibleRect(rect);

            if (rect.Contains((int)mev.RawX, (int)mev.RawY))
            {
                NotificationsAdapterText_Click(item, null);

                return;
            }

            item = listItem.FindViewById<TextView>(Resource.Id.removeNotification);

            item.GetGlobalVisibleRect(rect);

            if (rect.Contains((int)mev.RawX, (int)mev.RawY))
                NotificationsAdapter_RemoveClick(item, null);
        }

        /// <summary>
        /// Clear, AddAll and NotifyDataSetChanged run together in one block posted to the UI
        /// thread, so the list is emptied and refilled before the change is announced.
        /// </summary>
        public void UpdateList(IList<NotificationViewModel> items)
        {
            Client.Core.Helpers.Threads.InvokeToUIThread(
                () =>
                    {
                        Clear();
                        AddAll(items.Select(x => new NotificationVMWrapper { Model = x }).ToList<Object>());
                        NotifyDataSetChanged();
                    });
        }
    }
}
