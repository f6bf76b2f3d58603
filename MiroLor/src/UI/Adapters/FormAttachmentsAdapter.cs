/*
 * Shows attachment files in Android's built-in two-line list item. The first line holds the file
 * name, and the second holds, in gray, the extension-and-date text built by
 * FileManagementServiceAttachments. Row views are recycled through convertView and refilled on
 * every GetView call.
 */
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using Client.Core.ServiceAccessLayer.Files.FileManagementModels;
using Client.Core.ServiceAccessLayer.Files;
using MiroLor.Core.ServiceAccessLayer.Attachments;
using Android.App;
using Android.Graphics;

namespace MiroLor.UI.Adapters
{
    public class FormAttachmentsAdapter : BaseAdapter<FileModel>
    {
        private readonly List<FileModel> _attachments;
        private readonly Android.App.Activity _activity;

        public FormAttachmentsAdapter(Activity activity, List<FileModel> attachments)
        {
            // The caller's list is kept by reference, so Count and the rows follow whatever it
            // holds when the list is next drawn.
            _attachments = attachments;
            _activity = activity;
        }

        public override long GetItemId(int position)
        {
            // Ids are plain positions, so an id does not stay with its attachment if the list
            // order changes.
            return position;
        }

        public override FileModel this[int index] => _attachments[index];

        public override int Count => _attachments.Count;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            if (view == null)
            {
                view = _activity.LayoutInflater.Inflate(Android.Resource.Layout.SimpleListItem2, null);
            }

            var item = _attachments[position];

            view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = item.Name;

            var secondary = view.FindViewById<TextView>(Android.Resource.Id.Text2);
            secondary.Text = FileManagementServiceAttachments.FileExtensionAndDate(item);
            secondary.SetTextColor(Color.Gray);

            return view;
        }
    }
}
