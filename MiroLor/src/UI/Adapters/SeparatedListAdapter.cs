using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace MiroLor.UI.Adapters
{
	/// <summary>
	/// One list of sections: each section is a header row (the header layout's TextView showing the
	/// section's name) followed by the rows of that section's adapter. Header rows are not clickable;
	/// GetItem of a header row gives its name.
	/// </summary>
	public class SeparatedListAdapter : BaseAdapter
	{
		readonly List<KeyValuePair<string, IAdapter>> sections = new List<KeyValuePair<string, IAdapter>>();
		readonly int headerLayoutId;

		public SeparatedListAdapter(Context context, int headerLayoutId)
		{
			Context = context;
			this.headerLayoutId = headerLayoutId;
		}

		public Context Context { get; }

		public void AddSection(string header, IAdapter adapter)
		{
			sections.Add(new KeyValuePair<string, IAdapter>(header, adapter));
		}

		public override int Count => sections.Sum(section => section.Value.Count + 1);

		/// <summary>The section holding the position, and the position within it (-1 for its header).</summary>
		KeyValuePair<string, IAdapter> Find(int position, out int inSection)
		{
			foreach (var section in sections)
			{
				if (position <= section.Value.Count)
				{
					inSection = position - 1;
					return section;
				}
				position -= section.Value.Count + 1;
			}
			inSection = -1;
			return default;
		}

		public override Java.Lang.Object GetItem(int position)
		{
			var section = Find(position, out var inSection);
			return inSection < 0 ? new Java.Lang.String(section.Key) : section.Value.GetItem(inSection);
		}

		public override long GetItemId(int position) => position;

		public override bool IsEnabled(int position)
		{
			Find(position, out var inSection);
			return inSection >= 0;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var section = Find(position, out var inSection);
			if (inSection >= 0)
			{
				return section.Value.GetView(inSection, null, parent);
			}
			var header = (TextView)LayoutInflater.From(Context).Inflate(headerLayoutId, parent, false);
			header.Text = section.Key;
			return header;
		}
	}
}
