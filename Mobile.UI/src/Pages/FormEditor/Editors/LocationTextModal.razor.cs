using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Mobile.UI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mobile.UI.Pages.FormEditor.Editors
{
	/// <summary>
	/// Modal dialog will edit Location data.
	/// </summary>
	public partial class LocationTextModal
	{
		bool inProgress;
		Location location;

		/// <summary>
		/// Instance of parent's modal.
		/// </summary>
		[Parameter] new public ModalInstance Instance { get; set; }

		/// <summary>
		/// View of field information.
		/// </summary>
		[Parameter] public FieldView FieldView { get; set; }

		/// <summary>
		/// Close Modal callback.
		/// </summary>
		[Parameter] new public Action OnClose { get; set; }

		[Inject] LocationManager locationManager { get; set; }
		[Inject] private Common.ModalService modalService { get; set; }

		/// <summary>
		/// OnInitializedAsync override to set default parameters.
		/// </summary>
		/// <returns>Task</returns>
		protected override async Task OnInitializedAsync()
		{
			// FieldView.Value must be a GpsValue; any other type leaves gpsValue null and the next
			// line throws.
			GpsValue gpsValue = FieldView.Value as GpsValue;
			// The stored reading is shown only when both Latitude and FileId are set; otherwise a
			// position is requested, allowing a cached one.
			if (gpsValue.Latitude is not null && gpsValue.FileId is not null)
			{
				location = new Location { Latitude = gpsValue.Latitude, Longitude = gpsValue.Longitude, Accuracy = gpsValue.Accuracy };
			}
			else
			{
				await GetAndSetGPSCoordinates(false);
			}
		}

		/// <summary>
		/// Show modal.
		/// </summary>
		/// <param name="fieldView">FieldView</param>
		public static void Show(FieldView fieldView)
		{
			Services.Get<ModalService>().Show(typeof(LocationTextModal), new Dictionary<string, object>	{
				{ "FieldView", fieldView }
			});
		}

		/// <summary>
		/// Method will call location service to get their position.
		/// </summary>
		/// <param name="forceNew">True if should be forced to get new if method uses cached data instead.</param>
		/// <returns>Task</returns>
		private async Task GetAndSetGPSCoordinates(bool forceNew = false)
		{
			// The overlay is raised and rendered before the await so the spinner stays visible
			// while the position is fetched.
			inProgress = true;
			StateHasChanged();

			location = await locationManager.GetCurrentLocation(forceNew);

			// Whatever the lookup returns, including null, replaces the shown location before the
			// overlay is hidden.
			inProgress = false;
			StateHasChanged();
		}

		/// <summary>
		/// Refresh location.
		/// </summary>
		/// <returns>Task.</returns>
		private async Task RefreshClicked()
		{
			await GetAndSetGPSCoordinates(true);
		}

		/// <summary>
		/// Clear button click.
		/// </summary>
		private void ClearClicked()
		{
			// The value is stored on a worker thread and not awaited, so the modal closes without
			// waiting for the store to finish.
			Threads.InvokeToWorkerThread(async () =>
			{
				await FieldView.FieldValueViewModel.SetGPSValue(null, null, null, null, null);
			});

			modalService.Close(Instance);
		}

		/// <summary>
		/// Cancel button click.
		/// </summary>
		private void CancelClicked()
		{
			// Cancel leaves the field's stored value unchanged.
			modalService.Close(Instance);
		}

		/// <summary>
		/// Done button click.
		/// </summary>
		private void DoneClicked()
		{
			Threads.InvokeToWorkerThread(async () =>
			{
				// A null location, as when the lookup returned nothing, makes Done clear the field
				// just as Clear does.
				if (location is not null)
				{
					await FieldView.FieldValueViewModel.SetGPSValue(location.Latitude, location.Longitude, location.Accuracy, null, null);
				}
				else
				{
					await FieldView.FieldValueViewModel.SetGPSValue(null, null, null, null, null);
				}
			});

			modalService.Close(Instance);
		}
	}
}
