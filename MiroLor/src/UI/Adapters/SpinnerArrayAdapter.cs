/*
 * An ArrayAdapter for spinners whose drop-down list hides the first item. Entry 0 can therefore
 * appear in the closed spinner but is never offered as a choice. Each constructor only passes its
 * arguments to the matching ArrayAdapter constructor.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;

namespace MiroLor.UI.Adapters
{
	public class SpinnerArrayAdapter<T> : ArrayAdapter<T>
	{
		public SpinnerArrayAdapter(Context context, int textViewResourceId) : base(context, textViewResourceId)
		{
		}

		public SpinnerArrayAdapter(System.IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
		{
		}

		public SpinnerArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, objects)
		{
		}

		public SpinnerArrayAdapter(Context context, int resource, int textViewResourceId) : base(context, resource, textViewResourceId)
		{
		}

		public SpinnerArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId, objects)
		{
		}

		public SpinnerArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects) : base(context, resource, textViewResourceId, objects)
		{
		}

		public SpinnerArrayAdapter(Context context, int resource, int textViewResourceId, T[] objects) : base(context, resource, textViewResourceId, objects)
		{
		}

		public override View GetDropDownView(int position, View convertView, ViewGroup parent)
		{
			View dropdownView = null;

			if(position == 0)
			{
				// Position 0 gets a fresh TextView with zero height, marked Gone, so it takes no
				// space in the drop-down.
				var textView = new TextView(Context);
				textView.SetHeight(0);
				textView.Visibility = ViewStates.Gone;
				dropdownView = textView;
			}
			else
			{
				// Passing null instead of convertView makes the base build a new row. The empty
				// placeholder from position 0 is then never handed back for reuse as a real item.
				dropdownView = base.GetDropDownView(position, null, parent);
			}

			parent.VerticalScrollBarEnabled = false;
			return dropdownView;

		}
	}
}
