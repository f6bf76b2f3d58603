/*
 * Lists transfer targets, each with a name and an icon chosen by the target's type, and reuses row
 * views through a holder object stored in the view's Tag. GetItem hands out a fresh wrapper around
 * the target on each call. Item ids come from the hash code of the target's id.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Client.Core.ViewModels;
using Java.Lang;
using Java.Util.Concurrent.Atomic;
using String= Java.Lang.String;

namespace MiroLor.UI.Adapters
{
    public class TransferListAdapter : BaseAdapter
    {
        Context context;

        /// <summary>
        /// Caches the icon and text views so recycled rows skip the lookups; it derives from Java
        /// Object so it can be set as a View Tag.
        /// </summary>
        public class ViewHolder : Object
        {
            public ImageView ImageView { get; set; }
            public TextView TextView { get; set; }
        }

        public class PeerWrapper: Object
        {
            public ITransferTargetViewModel Peer { get; set; }
        }

        IList<ITransferTargetViewModel> peers;

        public TransferListAdapter(Context context, IList<ITransferTargetViewModel> peers)
        {
            this.context = context;
            this.peers = peers;
        }

        public override int Count
        {
            // A null list counts as empty, giving zero rows.
            get { return peers?.Count ?? 0; }
        }

        public override Object GetItem(int position)
        {
            // A new wrapper is built on every call, so two calls for the same position return
            // different objects around the same target.
            return new PeerWrapper { Peer = peers[position] };
        }

        public override long GetItemId(int position)
        {
            // The id is derived from the target's id rather than its position, widened from the
            // int hash code to long.
            return peers[position].Id.GetHashCode();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (convertView == null)
            {
                var inflator = context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
                convertView = inflator.Inflate(Resource.Layout.lvitem_PeersListRow, null);

                convertView.Tag = new ViewHolder
                {
                    ImageView = convertView.FindViewById<ImageView>(Resource.Id.transferTargetIcon),
                        TextView = convertView.FindViewById<TextView>(Resource.Id.transferTargetText)
                };
            }

            var vm = peers[position];

            ((ViewHolder)convertView.Tag).TextView.Text = vm.Name;

            // Employees and peers get the profile icon, and every other target type gets the phone
            // icon.
            if (vm is EmployeeTransferTargetViewModel || vm is Peer)
                ((ViewHolder)convertView.Tag).ImageView.SetImageResource(Resource.Drawable.ic_profile_large);
            else
                ((ViewHolder)convertView.Tag).ImageView.SetImageResource(Resource.Drawable.ic_devicePhone_large);

            return convertView;
        }
        
    }
}
