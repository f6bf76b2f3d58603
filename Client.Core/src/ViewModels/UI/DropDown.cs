/*
 * Selection model for a drop-down: an ordered key-to-object map plus a selected index, both
 * mirrored onto uiControl when one is attached. Selection changes in the UI flow back through
 * OnUiTextChanged into SelectedIndex and then out to OnSelectionChanged subscribers. SelectedValue
 * and SelectedKey are derived from the index on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Core.Helpers;

namespace Client.Core.ViewModels.UI
{
    public class DropDown : BasicControl
    {
        private OrderedDictionary<string, object> itemsSource;
        public Action<DropDown, int> OnSelectionChanged;
        public int SelectedIndex 
        { 
            get 
            { 
                return selectedIndex; 
            } 

            set 
            {
                // Negative, out-of-range and sourceless assignments are ignored, so once an item
                // is chosen the index cannot return to -1 through this setter.
                if (value < 0) { return; }
                if (itemsSource == null) { return; }
                if (value >= itemsSource.Count) { return; }
                selectedIndex = value;

                if (HasAttachedControl)
                {
                    uiControl.SelectedIndex = value;
                }
            }
        }
        public OrderedDictionary<string, object> ItemsSource 
        { 
            get 
            { 
                return itemsSource; 
            } 

            set 
            {
                // Replacing the items leaves selectedIndex unchanged.
                itemsSource = value;

                if (HasAttachedControl)
                {
                    uiControl.ItemsSource = value;
                }
            }
        }

        public string SelectedValue
        {
            get
            {
                try
                {
                    // An index of -1 or a null source throws inside the try and yields null;
                    // otherwise the result is the selected value's ToString.
                    return itemsSource.Values.ToList()[selectedIndex].ToString();
                }
                catch
                {
                    return null;
                }
            }
        }

        public string SelectedKey
        {
            get
            {
                try
                {
                    // The key is found by matching value text, so with duplicate values such as
                    // {"a":"X","b":"X"} and index 1 the key "a" is returned. When nothing matches,
                    // the result is null.
                    var record = itemsSource.FirstOrDefault(x => x.Value.ToString() == this.SelectedValue);
                    return record.Key;
                }
                catch
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// -1 marks nothing selected, and SignupPage checks for it.
        /// </summary>
        private int selectedIndex = -1;

        public DropDown(string placeholderText = "") : base(placeholderText)
        {
        }

        public override void InitializeUIControl()
        {
            base.InitializeUIControl();

            // Items are pushed before the index, so the control already holds the list the index
            // points into.
            uiControl.ItemsSource = itemsSource;
            uiControl.SelectedIndex = SelectedIndex;
            uiControl.OnSelectionChanged += OnUiTextChanged;
        }
        public override void ShutdownUIControl()
        {
            uiControl.OnSelectionChanged -= OnUiTextChanged;
            base.ShutdownUIControl();
        }

        private void OnUiTextChanged()
        {
            // An index of -1 from the control, or no control at all, is dropped by the setter, so
            // subscribers receive the previous SelectedIndex.
            SelectedIndex = uiControl != null ? uiControl.SelectedIndex : -1;
            OnSelectionChanged?.Invoke(this, SelectedIndex);
        }

        public void SetItemsSourceFromStringValueDictionary(Dictionary<string, string> stringValueDictionary)
        {
            // Values are boxed as object, and SelectedValue later returns their ToString, e.g. the
            // int 50 becomes "50".
            var itemDictionary = stringValueDictionary.ToDictionary(pair => pair.Key, pair => (object)pair.Value);
            this.ItemsSource = new OrderedDictionary<string, object>(itemDictionary);
        }
        
        public void SetItemsSourceFromIntValueDictionary(Dictionary<string, int> intValueDictionary)
        {
            var itemDictionary = intValueDictionary.ToDictionary(pair => pair.Key, pair => (object)pair.Value);
            this.ItemsSource = new OrderedDictionary<string, object>(itemDictionary);
        }
    }
}
