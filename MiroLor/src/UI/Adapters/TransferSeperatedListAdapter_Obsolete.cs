/*
 * Builds a sectioned list of transfer targets, one section per GroupByLetter value, each backed by
 * its own TransferAdapter_Obsolete. The one-argument constructor uses the section header layout
 * and adds no sections. The two-argument constructor uses the search header layout and fills the
 * sections at once.
 */
using System.Collections.Generic;
using Android.Content;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using System.Linq;

namespace MiroLor.UI.Adapters
{
	public class TransferSeperatedListAdapter_Obsolete : SeparatedListAdapter
	{
		public TransferSeperatedListAdapter_Obsolete(Context context)
			: base(context, Resource.Layout.transfer_dl_list_section_header)
		{
		}

		public TransferSeperatedListAdapter_Obsolete(Context context, IList<ITransferTargetViewModel> targets)
			: base(context, Resource.Layout.transfer_search_dl_list_section_header)
		{
			Fill(targets);
		}

		private static Dictionary<string, IList<ITransferTargetViewModel>> GroupTargets(IList<ITransferTargetViewModel> targets)
		{
			var res = new Dictionary<string, IList<ITransferTargetViewModel>>();
			IList<ITransferTargetViewModel> group = null;
			string key = null;
			// Sorting first puts equal letters into one run, so each key starts a new group only
			// once and res.Add is never given a duplicate. Example: letters B, A, B sort to A, B,
			// B and give groups A with one target and B with two.
			foreach (var target in targets.OrderBy(x => x.GroupByLetter))
			{
				if (target.GroupByLetter != key)
				{
                    group = new List<ITransferTargetViewModel>();
					key = target.GroupByLetter;
					res.Add(key, group);
				}
				group.Add(target);
			}
			return res;
		}

		public void Fill(IList<ITransferTargetViewModel> targets)
		{
			// Sections are added in key order, each wrapping that letter's targets.
			foreach (var kv in GroupTargets(targets).OrderBy(de => de.Key))
			{
				AddSection(kv.Key, new TransferAdapter_Obsolete(Context, kv.Value));
			}
		}
	}
}
