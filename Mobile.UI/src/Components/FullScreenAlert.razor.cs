/*
 * Renders a full-screen alert from FSAParameters: a header title, a title, a message with line
 * breaks, an optional list of other registered devices with disconnect buttons, and up to two
 * action buttons. OnInitialized picks up DeviceRegistrationManager when it is registered and
 * stores the instance in the static ComponentInstance. Other code can then call ApplyUpdates to
 * re-render the alert. Button actions and disconnects are sent to a worker thread through
 * Threads.InvokeToWorkerThread. Dispose clears the static reference only if it still points to
 * this instance.
 */
using Client.Core;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using DrabeRia.Common.Contracts.Shared.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Mobile.UI.Common;
using Mobile.UI.Shared;
using static Client.Core.BusinessLayer.JargonManager;
using Environment = System.Environment;

namespace Mobile.UI.Components;

public class FullScreenAlert : ComponentBase, IDisposable
{
	#region Fields

	/// <summary>
	/// Stays null when no DeviceRegistrationManager is registered, and then the device list is not
	/// rendered.
	/// </summary>
	private DeviceRegistrationManager deviceRegistrationManager;

	#endregion

	#region Parameters

	[Inject] private ModalService modalService { get; set; }
	[Parameter] public ModalInstance Instance { get; set; }
	/// <summary>
	/// Must be set before the first render: BuildRenderTree reads its members without null checks,
	/// and message must not be null because Replace is called on it.
	/// </summary>
	[Parameter] public FullScreenAlertParameters FSAParameters { get; set; }

    #endregion

    #region Properties

    /// <summary>
    /// Holds the most recently initialized alert, so only one instance is reachable through it at a
    /// time.
    /// </summary>
    public static FullScreenAlert ComponentInstance { get; set; }

	#endregion

	#region Rendering

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "fullscreen-alert");
		builder.AddMarkupContent(2, "<div class=\"safe-area-top\"></div>");

		builder.OpenComponent<Header>(3);
		builder.AddComponentParameter(4, "Title", FSAParameters.navigationTitle);
		builder.CloseComponent();

		builder.OpenElement(5, "div");
		builder.AddAttribute(6, "class", "content");

		builder.OpenElement(7, "div");
		builder.AddAttribute(8, "class", "title");
		builder.AddContent(9, FSAParameters.title);
		builder.CloseElement();

		builder.OpenElement(10, "div");
		builder.AddAttribute(11, "class", "message");
		// Only exact Environment.NewLine sequences are replaced. For example, "A" + NewLine + "B"
		// becomes "A<br />B". The result is cast to MarkupString, so the message is emitted as raw
		// HTML, not as escaped text.
		builder.AddContent(12, (MarkupString)FSAParameters.message.Replace(Environment.NewLine, "<br />"));
		builder.CloseElement();

		builder.OpenElement(13, "div");
		builder.AddAttribute(14, "class", "devices");
		// The devices div is always emitted, but it stays empty unless this is a
		// DeviceRegistration alert and the manager exists.
		if (FSAParameters.alertType == FullScreenAlertType.DeviceRegistration && deviceRegistrationManager != null)
		{
			// Each iteration reuses sequence numbers 15 to 30, and the diff matches repeated
			// devices by position within the loop.
			foreach (DeviceDef device in deviceRegistrationManager.DeviceRegistrationResult.OtherDevices)
			{
				builder.OpenElement(15, "div");
				builder.AddAttribute(16, "class", "device");

				builder.OpenElement(17, "div");
				builder.AddAttribute(18, "class", "device-info");

				builder.OpenElement(19, "div");
				builder.AddAttribute(20, "class", "device-name");
				builder.AddContent(21, device.Name);
				builder.CloseElement();

				builder.OpenElement(22, "div");
				builder.AddAttribute(23, "class", "device-model");
				builder.AddContent(24, device.Model);
				builder.CloseElement();

				builder.CloseElement();

				builder.OpenComponent<MudBlazor.MudButton>(25);
				builder.AddComponentParameter(26, "Color", MudBlazor.Color.Secondary);
				builder.AddComponentParameter(27, "Variant", MudBlazor.Variant.Filled);
				// The foreach variable is fresh for each iteration, so each button's lambda
				// disconnects its own device.
				builder.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => {
					Disconnect(device);
				}));
				builder.AddAttribute(29, "ChildContent", (RenderFragment)(childBuilder => {
					childBuilder.AddContent(30, DEVICE_REGISTRATION_DISCONNECT_BUTTON);
				}));
				builder.CloseComponent();

				builder.CloseElement();
			}
		}
		builder.CloseElement();

		builder.OpenElement(31, "div");
		builder.AddAttribute(32, "class", "button-wrapper");
		// The secondary button is rendered before the primary one, and each button appears only
		// when its text is non-empty.
		if (!string.IsNullOrEmpty(FSAParameters.secondaryButtonText))
		{
			builder.OpenComponent<MudBlazor.MudButton>(33);
			builder.AddComponentParameter(34, "Variant", MudBlazor.Variant.Text);
			// The callback is created with this component as receiver, so the component re-renders
			// after the click. The action itself runs on a worker thread, and the click handler
			// returns without waiting for it.
			builder.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => {
				Threads.InvokeToWorkerThread(FSAParameters.secondaryButtonAction);
			}));
			builder.AddAttribute(36, "ChildContent", (RenderFragment)(childBuilder => {
				childBuilder.AddContent(37, FSAParameters.secondaryButtonText);
			}));
			builder.CloseComponent();
		}
		if (!string.IsNullOrEmpty(FSAParameters.primaryButtonText))
		{
			builder.OpenComponent<MudBlazor.MudButton>(38);
			builder.AddComponentParameter(39, "Color", MudBlazor.Color.Primary);
			builder.AddComponentParameter(40, "Variant", MudBlazor.Variant.Filled);
			builder.AddComponentParameter(41, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => {
				Threads.InvokeToWorkerThread(FSAParameters.primaryButtonAction);
			}));
			builder.AddAttribute(42, "ChildContent", (RenderFragment)(childBuilder => {
				childBuilder.AddContent(43, FSAParameters.primaryButtonText);
			}));
			builder.CloseComponent();
		}
		builder.CloseElement();

		// Closes the content div and then the outer fullscreen-alert div.
		builder.CloseElement();
		builder.CloseElement();
	}

	#endregion

	#region Lifecycle Methods

	protected override void OnInitialized()
	{
		if (Services.IsSet<DeviceRegistrationManager>())
		{
			deviceRegistrationManager = Services.Get<DeviceRegistrationManager>();
		}
		// Overwrites any previously stored instance.
		ComponentInstance = this;
	}

	/// <summary>
	/// Updates any part of the UI that references this component
	/// </summary>
	public void ApplyUpdates()
	{
		// Marshals StateHasChanged onto the UI thread, so ApplyUpdates can be called from worker
		// threads.
		Threads.InvokeToUIThread(() => {
			StateHasChanged();
		});
	}

    private void Disconnect(DeviceDef device)
    {
		// Runs the platform disconnect off the UI thread. The device list is not re-rendered here,
		// so ApplyUpdates must be called to refresh it.
		Threads.InvokeToWorkerThread(() => {
			PlatformShared.PlatformDeviceRegistration.DisconnectDevice(device);
		});
    }

    public void Dispose()
	{
		// This guard keeps an older instance being disposed from clearing a newer instance that
		// has already replaced it.
		if (ComponentInstance == this)
			ComponentInstance = null;
	}

	#endregion
}
