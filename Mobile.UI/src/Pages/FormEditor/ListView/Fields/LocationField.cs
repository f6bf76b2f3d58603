using System;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Mobile.UI.Pages.FormEditor.Editors;

namespace Mobile.UI.Pages.FormEditor.ListView.Fields
{
    /// <summary>
    /// Shows the location text with an edit icon. Tapping the row opens the map editor when the
    /// field requires a map image, else the text editor, unless the field is locked.
    /// </summary>
    public class LocationField : ComponentBase, IDisposable
    {
        //Parameters
        [Parameter]
        public FieldOnSectionView FieldView { get; set; } = null!;

        //Properties
        private String LabelValue { get; set; }

        //Layout
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // The handler is on the mousedown of the whole row, so it fires on press, before any
            // click.
            builder.AddAttribute(1, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, Tapped));
            builder.AddAttribute(2, "class", "location-field");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "location-value");
            builder.AddContent(5, LabelValue);
            builder.CloseElement();

            builder.OpenComponent<MudIcon>(6);
            builder.AddAttribute(7, "Icon", Icons.Material.Filled.LocationOn);
            builder.CloseComponent();

            builder.CloseElement();
        }

        //Standard Methods
        protected override void OnInitialized()
        {
            // Added here and removed in Dispose with the same method groups. A lambda here would
            // not be removed by the -= there.
            this.FieldView.OnValueChanged += OnValueChanged;
            this.FieldView.OnIsLockedChanged += StateHasChangedUIThread;

            ApplyValue();
        }

        //Helper Methods
        protected void ApplyValue()
        {
            // A null value, or one that is not a GpsValue, shows as an empty string.
            LabelValue = (this.FieldView.Value as GpsValue)?.DisplayText ?? "";
        }

        protected void StateHasChangedUIThread()
        {
            Threads.InvokeToUIThread(() => StateHasChanged());
        }

        private void OnValueChanged()
        {
            // The value is reapplied and rendered on the UI thread, so LabelValue is only written
            // there.
            Threads.InvokeToUIThread(() =>
            {
                ApplyValue();
                StateHasChanged();
            });
        }

        protected void Tapped()
        {
            // A locked field opens no editor. OnIsLockedChanged only re-renders, since the row
            // shows no lock state of its own.
            if (FieldView.IsLocked)
                return;

            // Any value other than true selects the text editor.
            if (FieldView.FieldValueViewModel.Field.RequireMapImage == true)
                LocationMapModal.Show(FieldView);
            else
                LocationTextModal.Show(FieldView);
        }

        public void Dispose()
        {
            this.FieldView.OnValueChanged -= OnValueChanged;
            this.FieldView.OnIsLockedChanged -= StateHasChangedUIThread;
        }
    }
}
