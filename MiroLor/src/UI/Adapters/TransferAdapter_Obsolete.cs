/*
 * Lists transfer targets, each with an icon and a name, and treats a null list as empty. Each
 * newly inflated row gets a ViewHolder in its Tag holding its image and text views, so reused rows
 * are refilled without looking those views up again. Object here is Java.Lang.Object. ViewHolder
 * and PeerWrapper extend it so that one can be stored as a view Tag and the other returned from
 * GetItem.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Client.Core.ViewModels;
using Java.Lang;
using System.Collections.Generic;

namespace MiroLor.UI.Adapters
{
    public class TransferAdapter_Obsolete : BaseAdapter
    {
        public class ViewHolder : Object
        {
            public ImageView ImageView { get; set; }
            public TextView TextView { get; set; }
        }

        public class PeerWrapper : Object
        {
            public ITransferTargetViewModel Peer { get; set; }
        }

        public TransferAdapter_Obsolete(Context context, IList<ITransferTargetViewModel> peers)
        {
            _context = context;
            _peers = peers;
        }

        private Context _context;
        private IList<ITransferTargetViewModel> _peers;

        public override int Count
        {
            get
            {
                if (_peers == null)
                {
                    return 0;
                }
                return _peers.Count;
            }
        }

        public override Object GetItem(int position)
        {
            // A new wrapper is created on every call, carrying the target at that position.
            return new PeerWrapper { Peer = _peers[position] };
        }

        public override long GetItemId(int position)
        {
            // The row id is the hash code of the target's Id.
            return _peers[position].Id.GetHashCode();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (convertView == null)
            {
                // Only new rows are inflated and given a holder. A recycled convertView already
                // carries its holder in Tag.
                convertView = (_context.GetSystemService("layout_inflater") as LayoutInflater).Inflate(Resource.Layout.transfer_dl_list_item, null);
                convertView.Tag = new ViewHolder
                {
                    ImageView = convertView.FindViewById<ImageView>(Resource.Id.imageView1),
                    TextView = convertView.FindViewById<TextView>(Resource.Id.text1)
                };
            }
            var peer = _peers[position];
            ((ViewHolder)convertView.Tag).TextView.Text = peer.Name;
            // Employee targets and peers get the user icon; every other target gets the document
            // icon.
            if (peer is EmployeeTransferTargetViewModel || peer is Client.Core.ViewModels.Peer)
            {
                ((ViewHolder)convertView.Tag).ImageView.SetImageResource(Resource.Drawable.images_icon_user);
            }
            else
            {
                ((ViewHolder)convertView.Tag).ImageView.SetImageResource(Resource.Drawable.images_list_icon_document);
            }
            return convertView;
        }
    }
}
