/*
 * Pages a form's data layout tabs in a ViewPager and shows only tabs whose Visible flag is true or
 * unset. VisibleTabs is filtered from DataLayout.DataLayoutTabVMs once, in the constructor. Each
 * page fragment records two indexes for its tab: one in that full list and one among the visible
 * tabs. After VisibleTabs is replaced and the pager refreshed, GetItemPosition compares those
 * indexes with the current VisibleTabs. Unchanged pages are kept, moved pages are repositioned and
 * hidden pages are dropped.
 */
using System.Linq;
using Android.Database;
using Android.Support.V4.App;
using Client.Core.BusinessLayer;
using Client.Core.ViewModels;
using Java.Lang;
using MiroLor.UI.Fragments;
using System.Collections.Generic;

namespace MiroLor.UI.Adapters
{
	public class DataLayoutTabAdapter : Android.Support.V4.App.FragmentStatePagerAdapter
	{
        public DataLayout DataLayout { get; set; }
		public Dictionary<string, FieldValueViewModel> ValuesMap { get; set; }
        public List<DataLayoutTab> VisibleTabs { get; set; }

		public DataLayoutTabAdapter(FragmentManager fm, DataLayout dataLayout, Dictionary<string, FieldValueViewModel> valuesMap) : base(fm)
		{
            DataLayout = dataLayout;
            // A null Visible counts as visible. Example: tabs A (true), B (false) and C (null)
            // give VisibleTabs [A, C].
            VisibleTabs = DataLayout.DataLayoutTabVMs.Where(x => x.Visible ?? true).ToList();
			ValuesMap = valuesMap;
		}

		public override Fragment GetItem(int position)
		{
		    DataLayoutTab tab = this.VisibleTabs[position];
		    // Maps the visible position back to the tab's index in the full list. In the example
		    // above, position 1 is C at index 2, so ListId is (2 + 1) * 10000 = 30000.
		    var dataLayoutIndex = this.DataLayout.DataLayoutTabVMs.IndexOf(tab);
            return new FieldViewPageFragment() { Position = dataLayoutIndex, VisiblePosition = position, ListId = (dataLayoutIndex + 1) * 10000};
		}

		public override int GetItemPosition(Java.Lang.Object @object)
		{
			var fragment = @object as FieldViewPageFragment;
			if(fragment != null)
			{
			    // Position is the full-list index set in GetItem, so it still finds the same tab
			    // after visibility changes.
			    var dataLayoutIndex = fragment.Position;
                var tab = DataLayout.DataLayoutTabVMs[dataLayoutIndex];
			    if (tab.Visible ?? true)
			    {
			        var currentPosition = VisibleTabs.IndexOf(tab);
			        if (fragment.VisiblePosition == currentPosition)
			        {
			            // The tab is in the same visible slot as when the fragment was created, so
			            // the pager leaves it in place.
			            return PositionUnchanged;
			        }
			        return currentPosition;
			    }
			}
			// Reached for a tab that is now hidden, or for an object that is not a
			// FieldViewPageFragment; the pager then removes that page.
			return PositionNone;
		}

		public override int Count => VisibleTabs.Count(); //Number of tabs, form defines how many tabs to show

		public override ICharSequence GetPageTitleFormatted(int position)
		{
			// An untitled tab gets the pagination label followed by its zero-based position, so
			// the first one shows the label plus "0".
			return new Java.Lang.String(VisibleTabs[position].Name ?? $"{JargonManager.PAGINATION_PAGE}{position}"); //Sets the name of the tab
		}

		public override void RegisterDataSetObserver(DataSetObserver observer)
		{
			// Any exception from the base registration is logged and swallowed, not passed to the
			// caller.
			try
			{
				base.RegisterDataSetObserver(observer);
			}
			catch (System.Exception ex)
			{
				Client.Core.ServiceAccessLayer.Logger.LogException(ex);
			}
		}

		public override void UnregisterDataSetObserver(DataSetObserver observer)
		{
			try
			{
				base.UnregisterDataSetObserver(observer);
			}
			catch (System.Exception ex)
			{
				Client.Core.ServiceAccessLayer.Logger.LogException(ex);
			}
		}
	}
}
