/*
 * Lists folder view models in a RecyclerView, binding each folder's name into an inflated
 * FolderRow and handing a tapped folder to the hosting activity's SelectFolder. Each holder gets
 * its click handler once, at creation, and looks up its row only when clicked.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MiroLor.UI.Activities;
using Client.Core.ViewModels;

namespace MiroLor.UI.Adapters
{
	public class TemplateFoldersAdapter : RecyclerView.Adapter
	{
		/// <summary>
		/// The caller's list is kept by reference, so ItemCount and binding read its current
		/// contents.
		/// </summary>
		List<FolderListViewModel> folders;
		Activity parent;

		public TemplateFoldersAdapter(List<FolderListViewModel> folders, Activity parent)
		{
			this.folders = folders;
			this.parent = parent;
		}

		public override int ItemCount
		{
			get
			{
				return folders.Count;
			}
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			FoldersHolder vh = holder as FoldersHolder;
			var item = folders[position];
			vh.FolderName.Text = item.Name;	
		}

		/// <summary>
		/// Assumes parent is a SelectTemplateActivity; the cast gives null otherwise.
		/// </summary>
		void ItemView_Click(object sender, System.EventArgs e, int position)
		{
			// NoPosition comes back when the holder is no longer bound to a row, such as
			// mid-removal, so the tap is dropped rather than indexing with -1.
			if (position == RecyclerView.NoPosition) return;
			var folder = folders[position];
			(parent as SelectTemplateActivity).SelectFolder(folder);
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			View itemView = LayoutInflater.From(parent.Context).
						Inflate(Resource.Layout.FolderRow, parent, false);

			FoldersHolder vh = new FoldersHolder(itemView);
			// AdapterPosition is read when clicked, so a recycled holder opens the folder it
			// currently shows.
			vh.ItemView.Click += (sender, EventArgs) => ItemView_Click(sender, EventArgs, vh.AdapterPosition);
			return vh;
		}
	}

	public class FoldersHolder : RecyclerView.ViewHolder
	{
		public TextView FolderName { get; private set; }

		public FoldersHolder(View itemView) : base(itemView)
		{
			FolderName = itemView.FindViewById<TextView>(Resource.Id.folderName);
		}
	}
}
