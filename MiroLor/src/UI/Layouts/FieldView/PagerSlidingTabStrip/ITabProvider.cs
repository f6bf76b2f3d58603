/*
 * Supplies the tab strip with a view for each tab position, possibly reusing a recycled view, and
 * refreshes the content or style of an existing tab view. Updates asked for by position, with an
 * optional hint, are announced through events.
 */
using System;

using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace MiroLor.UI.Layouts.FieldView.PagerSlidingTabStrip
{
	public interface ITabProvider
	{
		event EventHandler<TabUpdateEventArgs> TabUpdated;

		event EventHandler<TabUpdateEventArgs> TabUpdateRequired;

		void RequestTabUpdate(int position, string hint = null);

		View GetTab(MiroLor.UI.Layouts.FieldView.PagerSlidingTabStrip.PagerSlidingTabStrip owner, ViewGroup root, int position, View recycled = null);

		void UpdateTab(View view, MiroLor.UI.Layouts.FieldView.PagerSlidingTabStrip.PagerSlidingTabStrip owner, int position, string hint = null);

		void UpdateTabStyle(View view, MiroLor.UI.Layouts.FieldView.PagerSlidingTabStrip.PagerSlidingTabStrip owner, int position);
	}
}
