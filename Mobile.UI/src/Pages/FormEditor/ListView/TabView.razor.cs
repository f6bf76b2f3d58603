/*
 * Drives previous and next navigation between the tabs of a data layout, skipping hidden tabs.
 * Visible tab indexes are recomputed on each use, and the neighbours of SelectedTabIndex are
 * picked from them.
 */
using System.Collections.Generic;
using System.Linq;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Mobile.UI.Pages.FormEditor.ListView;

public partial class TabView : ComponentBase
{
    private bool hasPreviousTab => GetVisibleTabIndexes().Any(x => x < DataLayoutView.SelectedTabIndex);
    private bool hasNextTab => GetVisibleTabIndexes().Any(x => x > DataLayoutView.SelectedTabIndex);

    [Parameter]
    public DataLayoutView DataLayoutView { get; set; }
    [Parameter]
    public Client.Core.BusinessLayer.FormLayer.ViewModels.TabView Tab { get; set; }

    private void PreviousClicked()
    {
        // Picks the nearest visible index below the current one. For example, with tabs 0 to 3,
        // tab 2 hidden and tab 3 selected, this gives 1. Last throws when there is none, which is
        // the case hasPreviousTab detects.
        int previousTabIndex = GetVisibleTabIndexes().Where(x => x < DataLayoutView.SelectedTabIndex).Last();
        DataLayoutView.SetSelectedTab(previousTabIndex);
    }

    private void NextClicked()
    {
        int nextTabIndex = GetVisibleTabIndexes().Where(x => x > DataLayoutView.SelectedTabIndex).First();
        DataLayoutView.SetSelectedTab(nextTabIndex);
    }

    private List<int> GetVisibleTabIndexes()
    {
        var result = new List<int>();
        for (var t = 0; t < DataLayoutView.Tabs.Count; t++)
        {
            if (DataLayoutView.Tabs[t].IsVisible)
                result.Add(t);
        }
        return result;
    }
}
