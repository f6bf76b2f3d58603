using System;
using System.ComponentModel;
using System.Threading.Tasks;

using Client.Core.BusinessLayer;
using Client.Core.ViewModels;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using MudBlazor;

namespace Mobile.UI.Pages.Settings {
    /// <summary>
    /// Profile tab: the user's first name, last name and phone number, which the settings manager
    /// saves as they change, and the email address the account signs in with.
    /// </summary>
    public class Profile : ComponentBase {
        [Inject] private SettingsManager settingsManager { get; set; }

        /// <summary>
        /// Null until OnInitializedAsync has the settings. The render checks this.
        /// </summary>
        private SettingsViewModel _settings;

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            // Nothing renders until the settings have been loaded.
            if (_settings == null) {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "content");
            // The setters write only to the view model that GetSettings returned.
            RenderTextField(builder, 2, JargonManager.SETTINGS_FIRSTNAME, _settings.FirstName, value => _settings.FirstName = value, false);
            RenderTextField(builder, 3, JargonManager.SETTINGS_LASTNAME, _settings.LastName, value => _settings.LastName = value, false);
            // The email row is read only and passes no setter, so it gets no ValueChanged.
            RenderTextField(builder, 4, JargonManager.SETTINGS_EMAILADDRESS, _settings.Username, null, true);
            RenderTextField(builder, 5, JargonManager.SETTINGS_PHONENUMBER, _settings.PhoneNumber, value => _settings.PhoneNumber = value, false);
            builder.CloseElement();
        }

        private void RenderTextField(RenderTreeBuilder builder, int sequence, string label, string value, Action<string> setValue, bool readOnly) {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTextField<string>>(0);
            builder.AddComponentParameter(1, "Label", label);
            builder.AddComponentParameter(2, "Variant", Variant.Text);
            builder.AddComponentParameter(3, "Value", value);
            builder.AddComponentParameter(4, "ReadOnly", readOnly);
            // Sequence 5 may be skipped, because sequence numbers must increase but need not be
            // contiguous. Without a setter, edits are not written back.
            if (setValue != null) {
                builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync() {
            // If GetSettings returns null, the tab stays empty.
            _settings = await settingsManager.GetSettings();
        }
    }
}
