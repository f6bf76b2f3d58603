/*
 * Finds required field values that are still empty and reports where each can be found on screen,
 * either in the form view of pages or in the list view of tabs and sections.
 * GetMissingRequiredFieldsViewPositions flags every value, then locates each missing one through
 * GetViewPosition. That method prefers the layout matching the current view and falls back to the
 * other layout or to an unmapped entry. The results are ordered by ViewPositionSorter, which
 * delegates to the nested location comparers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.ViewModels;
using DrabeRia.Common.Contracts.Shared.Types;

namespace Client.Core.BusinessLayer.Helpers
{
    public class RequiredFieldsHelper
    {
        /// <summary>
        /// Orders form-view positions by page number, then by position within the page.
        /// </summary>
        private class FormViewLocationSorter : IComparer<RequiredFieldViewPosition>
        {
            public int Compare(RequiredFieldViewPosition a, RequiredFieldViewPosition b)
            {
                int num = a.PageView.Number - b.PageView.Number;
                if (num != 0)
                {
                    return num;
                }
                return new FieldOnPageViewSorter().Compare(a.FieldOnPageView, b.FieldOnPageView);
            }
        }

        /// <summary>
        /// Orders list-view positions by tab, then section, then field sort number; both positions
        /// must carry tab, section and field views.
        /// </summary>
        private class ListViewLocationSorter : IComparer<RequiredFieldViewPosition>
        {
            public int Compare(RequiredFieldViewPosition a, RequiredFieldViewPosition b)
            {
                int num = a.TabView.DataLayoutTab.SortNumber - b.TabView.DataLayoutTab.SortNumber;
                if (num != 0)
                {
                    return num;
                }
                int num2 = a.SectionView.DataLayoutSection.SortNumber - b.SectionView.DataLayoutSection.SortNumber;
                if (num2 != 0)
                {
                    return num2;
                }
                return a.FieldOnSectionView.DataLayoutPosition.SortNumber - b.FieldOnSectionView.DataLayoutPosition.SortNumber;
            }
        }

        private class FieldOnPageViewSorter : IComparer<FieldOnPageView>
        {
            public int Compare(FieldOnPageView a, FieldOnPageView b)
            {
                // Coordinates are truncated to int before subtracting, so Y values 1.9 and 1.2
                // compare equal and X decides; the difference itself is returned as the sign.
                int num = (int)a.Position.Y - (int)b.Position.Y;
                if (num != 0)
                {
                    return num;
                }
                return (int)a.Position.X - (int)b.Position.X;
            }
        }

        private class ViewPositionSorter : IComparer<RequiredFieldViewPosition>
        {
            public int Compare(RequiredFieldViewPosition a, RequiredFieldViewPosition b)
            {
                // Groups order Primary first, then Secondary, then the rest.
                if (a.GroupType != b.GroupType)
                {
                    if (a.GroupType == RequiredFieldGroupType.Primary)
                    {
                        return -1;
                    }
                    if (b.GroupType == RequiredFieldGroupType.Primary)
                    {
                        return 1;
                    }
                    if (a.GroupType == RequiredFieldGroupType.Secondary)
                    {
                        return -1;
                    }
                    if (b.GroupType == RequiredFieldGroupType.Secondary)
                    {
                        return 1;
                    }
                }
                // Within one group all entries come from the same layout, because GetViewPosition
                // assigns the group by layout for a fixed current view, so checking only a's kind
                // is enough. Unmapped entries have neither kind and fall to a lower-cased name
                // comparison.
                if (a.FieldOnPageView != null)
                {
                    return new FormViewLocationSorter().Compare(a, b);
                }
                if (a.FieldOnSectionView != null)
                {
                    return new ListViewLocationSorter().Compare(a, b);
                }
                return a.FieldValue.Name.ToLower().CompareTo(b.FieldValue.Name.ToLower());
            }
        }


        /// <summary>
        /// A checkbox counts as filled unless it is blank or "false" in any case, so "False" is
        /// missing while "0" passes; other types only need non-blank text.
        /// </summary>
        public static bool CheckRequiredField(FieldValueViewModel fieldValue)
        {
            if (fieldValue.Field.Type == FieldType.CheckBox)
            {
                if (string.IsNullOrWhiteSpace(fieldValue.Value) || fieldValue.Value.ToLower() == "false")
                {
                    return false;
                }
            }
            else if (string.IsNullOrWhiteSpace(fieldValue.Value))
            {
                return false;
            }
            return true;
        }

        public static List<RequiredFieldViewPosition> GetMissingRequiredFieldsViewPositions(FormView form)
        {
            List<RequiredFieldViewPosition> list = new List<RequiredFieldViewPosition>();
            if (form.ValuesMap != null)
            {
                List<FieldValueViewModel> list2 = new List<FieldValueViewModel>();
                foreach (FieldValueViewModel value in form.ValuesMap.Values)
                {
                    // Sets the flag on every value, so values filled since the last check are
                    // cleared; Required must be exactly true.
                    value.IsMissingRequiredField = value.Field.Required == true && !CheckRequiredField(value);
                    if (value.IsMissingRequiredField)
                    {
                        list2.Add(value);
                    }
                }
                // Only visible pages and tabs are searched, in page-number and tab sort order. A
                // missing document or data layout view leaves the list null, and its lookup then
                // returns null.
                List<PageView> visibleSortedPages = form.DocumentView?.Pages.Where((PageView x) => x.IsVisible).OrderBy((PageView x) => x.Number).ToList();
                List<TabView> visibleSortedTabs = form.DataLayoutView?.Tabs.Where((TabView x) => x.IsVisible).OrderBy((TabView x) => x.DataLayoutTab.SortNumber).ToList();
                foreach (FieldValueViewModel item in list2)
                {
                    RequiredFieldViewPosition viewPosition = GetViewPosition(form.CurrentView, visibleSortedTabs, visibleSortedPages, item);
                    list.Add(viewPosition);
                }
                // Sorting waits until all positions are built, since the order depends on the
                // group each one receives.
                list.Sort(new ViewPositionSorter());
            }
            return list;
        }

        /// <summary>
        /// The layout matching the current view yields Primary entries and the other layout yields
        /// Secondary ones; a field found in neither becomes Unmapped with a fixed group name. Only
        /// FormView is tested explicitly, so any other view value takes the list-first path.
        /// </summary>
        private static RequiredFieldViewPosition GetViewPosition(FormManager.FormViewType view, List<TabView> visibleSortedTabs, List<PageView> visibleSortedPages, FieldValueViewModel fieldValue)
        {
            if (view == FormManager.FormViewType.FormView)
            {
                RequiredFieldViewPosition formViewPosition = GetFormViewPosition(visibleSortedPages, fieldValue);
                if (formViewPosition != null)
                {
                    formViewPosition.GroupType = RequiredFieldGroupType.Primary;
                    // Pages are labelled by their position among visible pages rather than by
                    // their own Number: with pages 1, 2 and 3 and page 2 hidden, page 3 is
                    // labelled 2.
                    formViewPosition.GroupName = $"{JargonManager.FORM_PAGE} {GetVisiblePageNumber(formViewPosition.PageView, visibleSortedPages)}";
                    return formViewPosition;
                }
                RequiredFieldViewPosition listViewPosition = GetListViewPosition(visibleSortedTabs, fieldValue);
                if (listViewPosition != null)
                {
                    listViewPosition.GroupType = RequiredFieldGroupType.Secondary;
                    listViewPosition.GroupName = listViewPosition.TabView.Name;
                    return listViewPosition;
                }
            }
            else
            {
                RequiredFieldViewPosition listViewPosition2 = GetListViewPosition(visibleSortedTabs, fieldValue);
                if (listViewPosition2 != null)
                {
                    listViewPosition2.GroupType = RequiredFieldGroupType.Primary;
                    listViewPosition2.GroupName = listViewPosition2.TabView.Name;
                    return listViewPosition2;
                }
                RequiredFieldViewPosition formViewPosition2 = GetFormViewPosition(visibleSortedPages, fieldValue);
                if (formViewPosition2 != null)
                {
                    formViewPosition2.GroupType = RequiredFieldGroupType.Secondary;
                    formViewPosition2.GroupName = $"{JargonManager.FORM_PAGE} {GetVisiblePageNumber(formViewPosition2.PageView, visibleSortedPages)}";
                    return formViewPosition2;
                }
            }
            return new RequiredFieldViewPosition
            {
                FieldValue = fieldValue,
                GroupType = RequiredFieldGroupType.Unmapped,
                GroupName = JargonManager.REQUIREDFIELDS_UNMAPPED
            };
        }

        /// <summary>
        /// Returns the first visible page, in the given order, that holds a visible placement of
        /// this exact value. Within a page, placements are ordered by Y then X, so the topmost,
        /// then leftmost one is chosen.
        /// </summary>
        private static RequiredFieldViewPosition GetFormViewPosition(List<PageView> visibleSortedPages, FieldValueViewModel fieldValue)
        {
            if (visibleSortedPages != null)
            {
                foreach (PageView item in visibleSortedPages.Where((PageView x) => x.Fields != null))
                {
                    FieldOnPageView fieldOnPageView = (from x in item.Fields
                                                       orderby x.Position.Y, x.Position.X
                                                       select x).FirstOrDefault((FieldOnPageView x) => x.IsVisible && x.FieldValueViewModel == fieldValue);
                    if (fieldOnPageView != null)
                    {
                        return new RequiredFieldViewPosition
                        {
                            PageView = item,
                            FieldOnPageView = fieldOnPageView,
                            FieldValue = fieldValue
                        };
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Searches the visible sections of each tab in sort order and returns the first visible
        /// field placement of this value. The tab, section and field are recorded for later sorting
        /// and grouping.
        /// </summary>
        private static RequiredFieldViewPosition GetListViewPosition(List<TabView> visibleSortedTabs, FieldValueViewModel fieldValue)
        {
            if (visibleSortedTabs != null)
            {
                foreach (TabView item in visibleSortedTabs.Where((TabView x) => x.Sections != null))
                {
                    foreach (SectionView item2 in from x in item.Sections
                                                  where x.IsVisible
                                                  orderby x.DataLayoutSection.SortNumber
                                                  where x.Fields != null
                                                  select x)
                    {
                        FieldOnSectionView fieldOnSectionView = (from x in item2.Fields
                                                                 orderby x.DataLayoutPosition.SortNumber
                                                                 select x).FirstOrDefault((FieldOnSectionView x) => x.IsVisible && x.FieldValueViewModel == fieldValue);
                        if (fieldOnSectionView != null)
                        {
                            return new RequiredFieldViewPosition
                            {
                                TabView = item,
                                SectionView = item2,
                                FieldOnSectionView = fieldOnSectionView,
                                FieldValue = fieldValue
                            };
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the 1-based ordinal of the page in the visible list; callers pass a page taken
        /// from that list, so the result is at least 1.
        /// </summary>
        private static int GetVisiblePageNumber(PageView pageView, List<PageView> visibleSortedPages)
        {
            return visibleSortedPages.FindIndex((PageView x) => x == pageView) + 1;
        }
    }
}
