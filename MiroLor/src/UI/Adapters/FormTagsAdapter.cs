/*
 * Lists tag names with a checkbox each, built from suggestions the form lacks (unchecked, first)
 * and its current tags (checked, after). Toggling a checkbox tells the parent activity, cast to
 * FormTagsActivity, to apply or remove that tag, then flips the stored flag and redraws that row.
 */
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MiroLor.UI.Activities;
using System;
using System.Collections.Generic;
using System.Linq;

using Environment = System.Environment;

namespace MiroLor.UI.Adapters
{
	public class FormTagsAdapter : RecyclerView.Adapter
	{
		/// <summary>
		/// Each pair is a tag name and whether it is currently applied; for current tags [a] and
		/// suggestions [a, b] the list becomes (b, false), (a, true).
		/// </summary>
		private List<KeyValuePair<string, bool>> tagsList;

		public Activity parent;

		public FormTagsAdapter(Activity parent, List<string> currentTags, List<string> suggestions)
		{
			this.parent = parent;
			tagsList = new List<KeyValuePair<string, bool>>();
			foreach (var suggestion in suggestions)
			{
				if (!currentTags.Contains(suggestion))
				{
					tagsList.Add(new KeyValuePair<string, bool>(suggestion, false));
				}
			}

			foreach (var currentTag in currentTags)
			{
				tagsList.Add(new KeyValuePair<string, bool>(currentTag, true));
			}
		}

		public override int ItemCount
		{
			get
			{
				return tagsList.Count;
			}
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			FormTagsHolder vh = holder as FormTagsHolder;
			var tagItem = tagsList[position];
			vh.TagName.Text = tagItem.Key;
			vh.Checked.Checked = tagItem.Value;
		}

		void ActionsClick(object sender, EventArgs e, int position)
		{
			// A holder not bound to a row reports NoPosition, and the click then does nothing.
			if (position == RecyclerView.NoPosition) return;
			var tagItem = tagsList[position];
			var activity = parent as FormTagsActivity;

			if (!tagItem.Value)
			{
				activity.ApplyExistingTag(tagItem.Key);
			}
			else
			{
				activity.RemoveTag(tagItem.Key);
			}

			// KeyValuePair is immutable, so the entry is replaced with one carrying the flipped
			// flag.
			tagsList[position] = new KeyValuePair<string, bool>(tagItem.Key, !tagItem.Value);
			NotifyItemChanged(position);
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			View itemView = LayoutInflater.From(parent.Context).
						Inflate(Resource.Layout.FormTagsRow, parent, false);

			FormTagsHolder vh = new FormTagsHolder(itemView);
			// The position is read from the holder at click time, so it follows rows that have
			// moved since the holder was created.
			vh.Checked.Click += (sender, e) => ActionsClick(sender, e, vh.AdapterPosition);
			return vh;
		}
	}

	public class FormTagsHolder : RecyclerView.ViewHolder
	{
		public TextView TagName { get; private set; }
		public CheckBox Checked { get; set; }

		public FormTagsHolder(View itemView) : base(itemView)
		{
			TagName = itemView.FindViewById<TextView>(Resource.Id.tagName);
			Checked = itemView.FindViewById<CheckBox>(Resource.Id.choose);
		}
	}
}
