/*
 * Splits transfer targets into sections keyed by each target's GroupByLetter, adding one
 * TransferListAdapter per letter under a header inflated from the list header layout.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using Client.Core.ViewModels;

namespace MiroLor.UI.Adapters
{
    public class TransferSeperatedListAdapter: SeparatedListAdapter
    {
        public TransferSeperatedListAdapter(Context context, IList<ITransferTargetViewModel> targets): base(context, Resource.Layout.lvitem_ListHeader)
        {
            Fill(targets);
        }

        /// <summary>
        /// This works because the targets are sorted first: each change of letter starts a new
        /// list, so equal letters arrive together and each key is added only once. Example: letters
        /// B, A, B sort to A, B, B, giving A with one target and B with two. An empty input yields
        /// an empty dictionary.
        /// </summary>
        static Dictionary<string, IList<ITransferTargetViewModel>> GroupTargets(IList<ITransferTargetViewModel> targets)
        {

            var dict = new Dictionary<string, IList<ITransferTargetViewModel>>();
            List<ITransferTargetViewModel> targetSegment = null;
            string currentLetter = null;
            foreach (var item in targets.OrderBy(x => x.GroupByLetter))
            {
                if(item.GroupByLetter != currentLetter)
                {
                    targetSegment = new List<ITransferTargetViewModel>();
                    currentLetter = item.GroupByLetter;
                    dict.Add(currentLetter, targetSegment);
                }
                targetSegment.Add(item);
            }

            return dict;
        }

        public void Fill(IList<ITransferTargetViewModel> targets)
        {
            var groupedTargets = GroupTargets(targets);

            // The groups are sorted by key again before sections are added, because Dictionary
            // enumeration order is not guaranteed to follow insertion order.
            foreach (var group in groupedTargets.OrderBy(de => de.Key))
            {
                var key = group.Key;
                var item = group.Value;

                AddSection(key, new TransferListAdapter(Context, item));
            }
        }
    }
}
