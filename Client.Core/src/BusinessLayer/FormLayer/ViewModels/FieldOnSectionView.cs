/*
 * Presents one field as placed in a data-layout section. Its visibility combines the layout
 * position's Visible flag with an optional filter that hides fields that are not required.
 * Initialize builds item views from the position's item ids and then subscribes to the position
 * and its field, forwarding their changes as visibility or border-color callbacks. Moving to the
 * next field ignores the requested type and returns the current form's data-layout NextField from
 * the FormManager service.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Client.Core.ViewModels;
using Client.Core.Helpers;
using static Client.Core.Helpers.Colors;
using DrabeRia.Common.Contracts.Shared.Types;
using static Client.Core.Helpers.Services;

namespace Client.Core.BusinessLayer.FormLayer.ViewModels
{
    public class FieldOnSectionView : FieldView
    {
        /// <summary>
        /// False by default, so every field follows only its layout Visible flag until
        /// SetRequiredFilter is called.
        /// </summary>
        bool OnlyShowRequiredFields;

        public DataLayoutPosition DataLayoutPosition { get; private set; }

        /// <summary>
        /// With the filter on, a field that is not required is hidden even when its layout position
        /// is visible.
        /// </summary>
        public override bool IsVisible => (DataLayoutPosition?.Visible ?? true) && (!OnlyShowRequiredFields || IsRequired);

        public override string Alignment => DataLayoutPosition.Field.Align ?? "Left";

        public List<ItemView> Items { get; protected set; }


        public FieldOnSectionView(DataLayoutPosition dataLayoutPosition, FieldValueViewModel fieldValueViewModel)
            : base(fieldValueViewModel)
        {
            if (dataLayoutPosition == null)
            {
                throw new ArgumentNullException(nameof(dataLayoutPosition));
            }

            this.DataLayoutPosition = dataLayoutPosition;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            GenerateItemsList();

            ForegroundColor = Colors.HexToRGBA(FieldValueViewModel.Field.Color);

            this.DataLayoutPosition.PropertyChanged += DataLayoutPosition_PropertyChanged;
            // Both the position and its field feed one handler, which tells events apart by
            // property name only.
            this.DataLayoutPosition.Field.PropertyChanged += DataLayoutPosition_PropertyChanged;
        }

        private void GenerateItemsList()
        {
            this.Items = new List<ItemView>();

            var itemIds = this.DataLayoutPosition.ItemIds;

            // Maps each item id to the single field item with that id and drops ids with no match
            // or with no Field or Items. The list follows the order of ItemIds, a null ItemIds
            // gives an empty list, and two items sharing an id make SingleOrDefault throw.
            var groupItemDefList = itemIds?
                .Select(x => DataLayoutPosition.Field?.Items?.SingleOrDefault(item => item.Id == x))
                .Where(x => x != null);

            if (groupItemDefList != null)
            {
                foreach (var item in groupItemDefList)
                {
                    this.Items.Add(new ItemView(item));
                }
            }
        }

        private void DataLayoutPosition_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //
            // Forwarding of PropertyChanged Events from DataLayoutPosition
            //
            if (e.PropertyName == nameof(DataLayoutPosition.Visible))
            {
                OnIsVisibleChanged?.Invoke();
            }
            else if (e.PropertyName == nameof(Client.Core.ViewModels.Field.Required))
            {
                // A Required change only affects visibility while the required-only filter is
                // active.
                if (OnlyShowRequiredFields)
                    OnIsVisibleChanged?.Invoke();
            }
            else if (e.PropertyName == nameof(DataLayoutPosition.BorderColor))
            {
                OnBorderColorChanged?.Invoke();
            }
        }

        /// <summary>
        /// Compares visibility before and after the change so that the callback fires only when the
        /// result actually flips.
        /// </summary>
        public void SetRequiredFilter(bool onlyShowRequiredFields)
        {
            var wasVisible = this.IsVisible;

            this.OnlyShowRequiredFields = onlyShowRequiredFields;

            // If visibility changed, notify updated visibility

            if (wasVisible != IsVisible)
                OnIsVisibleChanged?.Invoke();
        }

        public override FieldView GetNextFieldView(NextFieldType nextFieldType)
        {
            // Resolves FormManager through the static Services accessor; the requested navigation
            // type plays no part.
            var formManager = Get<FormManager>();
            return formManager.CurrentForm.DataLayoutView.NextField;
        }

        public override void Dispose()
        {
            // Detaches from both sources subscribed in Initialize before the base class detaches
            // its own handlers.
            DataLayoutPosition.PropertyChanged -= DataLayoutPosition_PropertyChanged;
            DataLayoutPosition.Field.PropertyChanged -= DataLayoutPosition_PropertyChanged;

            base.Dispose();
        }
    }
}
