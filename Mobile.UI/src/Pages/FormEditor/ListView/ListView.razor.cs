/*
 * Binds a MudTabs strip to DataLayoutView's selected tab index and renders a TabView for the
 * selected tab below it. Selection lives in DataLayoutView; ActivePanelIndex forwards reads and
 * writes, so a click on the strip and a change made elsewhere end in the same state. When tab
 * visibility changes, the selection is moved off a hidden tab. ShowFieldView selects a tab and
 * then scrolls to a field once that tab has been rendered, which OnAfterRender records in
 * renderedTabIndex.
 */
using System;
using MudBlazor;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Client.Core.Helpers;
using System.Threading.Tasks;
using Mobile.UI.Pages.FormEditor.Editors;
using System.Linq;
using Microsoft.AspNetCore.Components.Web;
using Mobile.UI.Common;
using DrabeRia.Common.Contracts.Shared.Types;
using MudBlazor.Utilities;
using SkiaSharp;
using Microsoft.JSInterop;
using Client.Core.BusinessLayer;

namespace Mobile.UI.Pages.FormEditor.ListView
{
    /// <summary>
    /// Shows the tab strip and the selected tab's content. The static Current points at the last
    /// initialised instance so other code can call ShowFieldView. Dispose sets it back to null
    /// when it still points at the disposed instance.
    /// </summary>
    public class ListView : ComponentBase, IDisposable
    {

        [Inject] FormManager formManager { get; set; }

        [Inject] IJSRuntime JS { get; set; }



        /// <summary>
        /// MudTabs writes here through ActivePanelIndexChanged. This works because one MudTabPanel
        /// is emitted per entry of DataLayoutView.Tabs in order, so panel index and tab index
        /// match.
        /// </summary>
        int ActivePanelIndex
        {
            get => DataLayoutView.SelectedTabIndex;
            set => DataLayoutView.SetSelectedTab(value);
        }

        public static ListView Current;

        /// <summary>
        /// -1 means nothing has rendered yet; after each render it holds the index that was on
        /// screen, and ShowFieldView waits on it.
        /// </summary>
        int renderedTabIndex = -1;

        [Parameter]
        public DataLayoutView DataLayoutView { get; set; }

        protected override void OnInitialized()
        {
            Current = this;
            DataLayoutView.OnSelectedTabChanged += OnSelectedTabChanged;
            foreach (var tabView in DataLayoutView.Tabs)
            {
                tabView.OnIsVisibleChanged += OnIsVisibleChanged;
            }
            // Runs before the first render so the initial selection is not a hidden tab.
            EnsureVisibleTabIsSelected();
        }

        protected override void OnAfterRender(bool firstRender)
        {
            renderedTabIndex = ActivePanelIndex;
        }

        void OnSelectedTabChanged()
        {
            Threads.InvokeToUIThread(StateHasChanged);
        }

        void OnIsVisibleChanged()
        {
            // The selection is corrected on the raising thread; only the re-render is marshalled.
            EnsureVisibleTabIsSelected();
            Threads.InvokeToUIThread(StateHasChanged);
        }

        void EnsureVisibleTabIsSelected()
        {
            var visibleTabs = DataLayoutView.Tabs.Where(x => x.IsVisible).ToList();
            // Requires Tabs to be non-empty and SelectedTabIndex to be in range, or the indexer
            // throws.
            var selectedTabView = DataLayoutView.Tabs[DataLayoutView.SelectedTabIndex];

            if (!visibleTabs.Contains(selectedTabView))
            {

                // Searches forward from the current index, then backward. With visibility [yes,
                // no, no, yes] and index 1, Skip(1) finds index 3. If index 3 were hidden too,
                // Take(1) reversed finds index 0. If no tab is visible, the selection is left
                // unchanged.
                var nextVisibleTab = DataLayoutView.Tabs.Skip(DataLayoutView.SelectedTabIndex).FirstOrDefault(x => x.IsVisible);
                if (nextVisibleTab != null)
                {
                    DataLayoutView.SetSelectedTab(DataLayoutView.Tabs.IndexOf(nextVisibleTab));
                    return;
                }
                else
                {
                    var prevVisibleTab = DataLayoutView.Tabs.Take(DataLayoutView.SelectedTabIndex).Reverse().FirstOrDefault(x => x.IsVisible);
                    if (prevVisibleTab != null)
                    {
                        DataLayoutView.SetSelectedTab(DataLayoutView.Tabs.IndexOf(prevVisibleTab));
                    }
                }
            }
        }

        public async Task ShowFieldView(Client.Core.BusinessLayer.FormLayer.ViewModels.TabView tabView, FieldOnSectionView fieldView)
        {
            // If tabView is not in Tabs, IndexOf gives -1, and that value is passed on unchecked.
            var tabIndex = DataLayoutView.Tabs.IndexOf(tabView);
            DataLayoutView.SetSelectedTab(tabIndex);
            // WaitHelper.TryWhen is given a condition that becomes true once OnAfterRender has
            // seen the target tab, and a scroll to the element whose id is the field's layout
            // position Id. ShowFieldView does not await it, so the returned task completes before
            // the scroll.
            WaitHelper.TryWhen(()=>renderedTabIndex==tabIndex,async ()=>
            {
                await JS.InvokeVoidAsync("scrollToElement", fieldView.DataLayoutPosition.Id.ToString());
            });
        }

        public void Dispose()
        {
            // Only clears Current if no newer instance has replaced it.
            if (Current == this)
                Current = null;
            DataLayoutView.OnSelectedTabChanged -= OnSelectedTabChanged;
            // Unsubscribes from the tabs present now; the list is expected to be the same one
            // OnInitialized walked.
            foreach (var tabView in DataLayoutView.Tabs)
            {
                tabView.OnIsVisibleChanged -= OnIsVisibleChanged;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTabs>(0);
            builder.AddComponentParameter(1, "Elevation", 4);
            builder.AddComponentParameter(2, "Style", "z-index:1;");
            builder.AddComponentParameter(3, "SliderAnimation", false);
            builder.AddComponentParameter(4, "ActivePanelIndex", ActivePanelIndex);
            builder.AddComponentParameter(5, "ActivePanelIndexChanged", EventCallback.Factory.Create<int>(this, (int value) => { ActivePanelIndex = value; }));
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(childContent =>
            {
                foreach (var tab in DataLayoutView.Tabs)
                {
                    childContent.OpenComponent<MudTabPanel>(7);
                    childContent.AddComponentParameter(8, "Tag", tab);
                    childContent.AddComponentParameter(9, "Text", tab.Name);
                    childContent.AddComponentParameter(10, "Disabled", !tab.IsVisible);
                    // Hidden tabs still emit a disabled, zero-size panel instead of being skipped,
                    // which keeps panel indices aligned with Tabs indices.
                    childContent.AddComponentParameter(11, "Style", tab.IsVisible ? "text-transform:none;min-width:unset;text-wrap:wrap;max-width:250px;" : "width:0px;overflow:hidden;min-width:0px;padding:0px;height:0px;");
                    childContent.CloseComponent();
                }
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(12, "\r\n\r\n");

            builder.OpenComponent<TabView>(13);
            builder.AddComponentParameter(14, "DataLayoutView", DataLayoutView);
            builder.AddComponentParameter(15, "Tab", DataLayoutView.Tabs[DataLayoutView.SelectedTabIndex]);
            // Keying on the tab's Id makes Blazor create a fresh TabView when the selection
            // changes, rather than reusing the old instance with a new Tab parameter.
            builder.SetKey(DataLayoutView.Tabs[DataLayoutView.SelectedTabIndex].DataLayoutTab.Id);
            builder.CloseComponent();
        }
    }
}
