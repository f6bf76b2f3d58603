/*
 * Shows a list of device definitions in a RecyclerView, one row per entry with its name, model and
 * a disconnect button. A tapped button hands that row's device to
 * PlatformDeviceRegistration.DisconnectDevice. OnCreateViewHolder inflates the row and attaches
 * the click handler once per holder, while OnBindViewHolder only fills in text, so a recycled row
 * keeps its single handler. The list given to the constructor is kept by reference, so the count
 * and lookups reflect its contents at the moment they run.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using DrabeRia.Common.Contracts.Shared.Types;
using PlatformShared;
using System;
using System.Collections.Generic;

namespace MiroLor.UI.Adapters
{
    public class DeviceListAdapter : RecyclerView.Adapter
    {
        public List<DeviceDef> devices;
        public Activity parent;

        public DeviceListAdapter(List<DeviceDef> printConfigs, Activity parent)
        {
            this.devices = printConfigs;
            this.parent = parent;
        }
        public override int ItemCount => devices.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if(holder is DeviceHolder deviceHolder)
            {
                deviceHolder.Name.Text = devices[position].Name;
                deviceHolder.Model.Text = devices[position].Model;
                deviceHolder.Disconnect.Text = JargonManager.DEVICE_REGISTRATION_DISCONNECT_BUTTON;
            }
        }

        void Disconnect_Click(object sender, EventArgs e, int position)
        {
            if (position == RecyclerView.NoPosition) return;
            PlatformDeviceRegistration.DisconnectDevice(devices[position]); 
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_chosen_device, parent, false);

            DeviceHolder deviceHolder = new DeviceHolder(view);
            deviceHolder.Disconnect.Click += (sender, EventArgs) =>
            {
                // The position is read from AdapterPosition when the click happens, not captured
                // at creation, because the holder is reused for other rows. It is NoPosition while
                // the row is being removed or is not yet laid out, and Disconnect_Click ignores
                // that case.
                Disconnect_Click(sender, EventArgs, deviceHolder.AdapterPosition);
            };

            return deviceHolder;
        }
    }

    public class DeviceHolder : RecyclerView.ViewHolder
    {
        public TextView Name { get; private set; }
        public TextView Model { get; private set; }
        public Button Disconnect { get; private set; }
        public DeviceHolder(View itemView) : base(itemView)
        {
            this.Name = itemView.FindViewById<TextView>(Resource.Id.deviceNameText);
            this.Model = itemView.FindViewById<TextView>(Resource.Id.deviceModelText);
            this.Disconnect = itemView.FindViewById<Button>(Resource.Id.disconnectDeviceButton);
        }
    }
}
