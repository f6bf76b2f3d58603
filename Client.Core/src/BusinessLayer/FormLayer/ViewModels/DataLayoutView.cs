/*
 * Builds a navigable view over the first data layout of a form template: its tabs, sections and
 * fields, the selected tab and field, and that field's visible neighbours. The constructor
 * validates the template chain. Initialize builds one TabView per layout tab and subscribes to
 * visibility changes at every level, and Dispose undoes both. SetSelectedTab and SetSelectedField
 * keep the selection state consistent and raise the Action callbacks only after real changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using DrabeRia.Common.Contracts.Shared.Types;

namespace Client.Core.BusinessLayer.FormLayer.ViewModels
{
    public class DataLayoutView : IDisposable
    {
        /// <summary>
        /// Plain delegate fields, invoked with ?. so a null field simply means no listener.
        /// </summary>
        public Action? OnSelectedTabChanged;
        public Action? OnSelectedFieldChanged;
        public Action? OnPreviousNextChanged;
        public Action? OnOnlyShowRequiredFieldsChanged;

        public List<TabView> Tabs { get; private set; }
        public FieldView? SelectedField { get; private set; }
        public FieldView? NextField { get; private set; }
        public FieldView? PreviousField { get; private set; }
        /// <summary>
        /// Null until Initialize runs; then holds every field of every tab and section in tab,
        /// section, field order, whether visible or not.
        /// </summary>
        public List<FieldOnSectionView> AllFieldViews { get; private set; }
        public bool OnlyShowRequiredFields { get; private set; }
        public int SelectedTabIndex { get; private set; }
        
        private FormViewModel formViewModel;
        private DataLayout dataLayout;

        public DataLayoutView(FormViewModel formViewModel)
        {
            this.Tabs = new List<TabView>();
             if(formViewModel == null)
             {
                    throw new ArgumentNullException(nameof(formViewModel));
             }
             else if(formViewModel.Template == null)
             {
                    throw new ArgumentNullException("formViewModel.Template");
             }
             else if(formViewModel.Template.DataLayoutVMs == null)
             {
                    throw new ArgumentNullException("formViewModel.Template.DataLayouts");
             }
             else if (formViewModel.Template.DataLayoutVMs.Count < 1)
             {  // No Data layout found, create a new default one
                // When DataLayoutVMs is empty, DataLayouts is replaced by a list holding one new
                // DataLayout before the first entry of DataLayoutVMs is read below.
                formViewModel.Template.DataLayouts = new List<DataLayoutDef>()
                { 
                    new DataLayout() // Create a single new data layout
                };
             }

            // Assume First Data Layout, there should only be one on forms designed in the solution.
            dataLayout = formViewModel.Template.DataLayoutVMs[0];      
            if (dataLayout == null)
            {
                throw new ArgumentNullException("formViewModel.Template.DataLayoutVMs[0]");
            }

            if (dataLayout.DataLayoutTabVMs == null)
            {
                throw new ArgumentNullException("dataLayout.DataLayoutTabVMs");
            }

            this.formViewModel = formViewModel;
        }

        /// <summary>
        /// Must run before SetRequiredFilter, which iterates the AllFieldViews set here; tabs are
        /// awaited in turn, so Tabs keeps the order of DataLayoutTabVMs.
        /// </summary>
        public async Task Initialize()
        {
            // No Tabs, set one up
            if(dataLayout.DataLayoutTabVMs.Count() < 1) {
                dataLayout.DataLayoutTabs = new List<DataLayoutTabDef>();
                var newTab = new DataLayoutTab()
                {
                    Name = $"Tab {1}",
                };
                dataLayout.DataLayoutTabs.Add(newTab);
            }

            foreach (var dataLayoutTab in dataLayout.DataLayoutTabVMs)
            {
                TabView tabView = new TabView(dataLayoutTab, formViewModel.ValuesMap);
                await tabView.Initialize();
                   
                this.Tabs.Add(tabView);
            }
            
            // Subscribing at tab, section and field level means that hiding or showing anything in
            // the tree recomputes PreviousField and NextField.
            foreach (TabView tab in this.Tabs)
            {
                tab.OnIsVisibleChanged += OnIsVisibleChanged;
            }

            foreach (SectionView section in this.Tabs.SelectMany(x=>x.Sections))
            {
                section.OnIsVisibleChanged += OnIsVisibleChanged;
            }
            
            AllFieldViews = this.Tabs.SelectMany(tab=>tab.Sections.SelectMany(section=>section.Fields)).ToList();
            foreach (FieldOnSectionView fieldView in AllFieldViews)
            {
                fieldView.OnIsVisibleChanged += OnIsVisibleChanged;
            }
        }

        public void SetRequiredFilter(bool onlyShowRequiredFields)
        {
            OnlyShowRequiredFields = onlyShowRequiredFields;
            foreach (FieldOnSectionView field in AllFieldViews)
            {
                field.SetRequiredFilter(onlyShowRequiredFields);
            }
            OnOnlyShowRequiredFieldsChanged?.Invoke();
        }
        
        private void OnIsVisibleChanged()
        {
            this.UpdatePreviousAndNext();
        }
        
        public void SetSelectedTab(int tabIndex)
        {
            // An out-of-range index is logged and ignored, leaving tab and field selection
            // unchanged.
            if (tabIndex < 0 || tabIndex >= this.Tabs.Count)
            {
                Logger.Log(LogLevel.Error, $"Assignment to current tab was out of range: {tabIndex} must be non-negative and less than tab count value of ${this.Tabs.Count}");
                return;
            }
            // The field is cleared only when the tab really changes; reselecting the current tab
            // keeps the selected field.
            if (this.AssignSelectedTab(tabIndex))
            {
                this.SetSelectedField(null);
            }
        }

        /// <summary>
        /// Raises OnSelectedTabChanged only on a real change and leaves the selected field alone,
        /// so SetSelectedField can switch tabs without clearing itself.
        /// </summary>
        private bool AssignSelectedTab(int tabIndex)
        {
            if (tabIndex == this.SelectedTabIndex)
            {
                return false;
            }

            this.SelectedTabIndex = tabIndex;
            this.OnSelectedTabChanged?.Invoke();
            return true;
        }
        
        public void SetSelectedField(FieldView? targetField)
        {
            // Reselecting the same field does nothing and raises no callbacks.
            if (targetField == this.SelectedField)
            {
                return;
            }

            this.SelectedField = targetField;

            if (targetField == null)
            {
                // The neighbours are cleared directly, so OnPreviousNextChanged is not raised on
                // deselection.
                this.PreviousField = null;
                this.NextField = null;
            }
            else
            {
                // Selecting a field on another tab switches to that tab first, so the tab and
                // field agree when the handlers run.
                int tabIndex = this.GetTabIndexForFieldView(targetField);
                if (tabIndex != this.SelectedTabIndex)
                {
                    this.AssignSelectedTab(tabIndex);
                }
                
                this.UpdatePreviousAndNext();
            }

            // Raised last, after the tab switch and the neighbour update, so handlers see the
            // final state.
            this.OnSelectedFieldChanged?.Invoke();
        }
        
        private int GetTabIndexForFieldView(FieldView fieldView)
        {
            return this.Tabs.FindIndex(x => x.Sections.SelectMany(s => s.Fields).Contains(fieldView));
        }
        
        private void UpdatePreviousAndNext()
        {
            // Keeps only fields whose tab, section and own flag are all visible, in tab, section,
            // field order.
            List<FieldOnSectionView> visibleFields = this.Tabs
                .Where(x => x.IsVisible)
                .SelectMany(x => x.Sections)
                .Where(x => x.IsVisible)
                .SelectMany(x => x.Fields)
                .Where(x => x.IsVisible)
                .ToList();

            // Example: with visible [A, B, C] and B selected, the index is 1, so Previous is A and
            // Next is C. A selection that is null, hidden or not a FieldOnSectionView gives -1, so
            // Previous is null and Next is the first visible field, if there is one.
            int currentIndex = visibleFields.IndexOf(this.SelectedField as FieldOnSectionView);
            
            FieldOnSectionView? previousField = currentIndex > 0 ? visibleFields[currentIndex - 1] : null;
            FieldOnSectionView? nextField = currentIndex < visibleFields.Count - 1 ? visibleFields[currentIndex + 1] : null;
            
            // Both neighbours are always stored, but the callback fires only when either one
            // differs from before.
            bool hasChanged = previousField !=  this.PreviousField || nextField != this.NextField;
            
            this.PreviousField = previousField;
            this.NextField = nextField;
                
            if (hasChanged)
            {
                this.OnPreviousNextChanged?.Invoke();
            }
        }       

        /// <summary>
        /// Detaches the handlers at all three levels before disposing the tabs; the null guard on
        /// AllFieldViews covers disposal without a prior Initialize.
        /// </summary>
        public void Dispose()
        {
            foreach (TabView tab in this.Tabs)
            {
                tab.OnIsVisibleChanged -= OnIsVisibleChanged;
            }

            foreach (SectionView section in this.Tabs.SelectMany(x=>x.Sections))
            {
                section.OnIsVisibleChanged -= OnIsVisibleChanged;
            }
            
            foreach (FieldOnSectionView fieldView in AllFieldViews ?? Enumerable.Empty<FieldOnSectionView>())
            {
                fieldView.OnIsVisibleChanged -= OnIsVisibleChanged;
            }

            if (Tabs != null)
            {
                foreach (TabView tab in Tabs)
                {
                    tab.Dispose();
                }
            }
        }
    }
}
