/*
 * Completes a form only when every required field passes RequiredFieldsHelper's check: it stamps
 * the UTC completion time, records the current location when one is available, and masks fields
 * flagged for masking. Otherwise it leaves the form unchanged and returns MissingFields with a
 * message naming each failing field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using Mobile.Common;

namespace Client.Core.BusinessLayer.Helpers
{
	public class FormCompleteHelper
	{
		public async Task<ReturnValue<CompleteFormResult, string>> CompleteForm(FormViewModel form,  LocationManager locationManager)
		{
			// Any non-null CompletedDate ends the call here, so a completed form is never
			// re-validated or re-stamped.
			if (form.CompletedDate != null)
			{
				return new ReturnValue<CompleteFormResult, string>(CompleteFormResult.AlreadyCompleted);
			}

			var requiredFields = new List<string>();

			foreach (var fieldValueViewModel in form.ValuesMap.Values)
			{
				// Required is nullable; null counts as not required.
				if (fieldValueViewModel.Field.Required.GetValueOrDefault())
				{
					if (!RequiredFieldsHelper.CheckRequiredField(fieldValueViewModel))
					{
						requiredFields.Add(fieldValueViewModel.Field.Name);
					}
				}
			}

			if (requiredFields.Count == 0)
			{
				form.CompletedDate = Dates.Format(DateTimeOffset.UtcNow);

				// A null manager, location or coordinate leaves Latitude and Longitude as they
				// were, and the form still completes.
				if (locationManager != null)
				{
					var location = await locationManager.GetCurrentLocation(false);

					if (location != null &&
						location.Latitude != null &&
						location.Latitude != null &&
						location.Longitude != null)
					{

						form.Latitude = location.Latitude;
						form.Longitude = location.Longitude;

					}
				}

				foreach (var fieldValueViewModel in form.ValuesMap.Values)
				{
					if (fieldValueViewModel.Field.MaskOnComplete.GetValueOrDefault() &&
						!string.IsNullOrEmpty(fieldValueViewModel.Value))
					{
						// The mask keeps the length, so "1234" is saved as "****".
						fieldValueViewModel.SaveValue(new DrabeRia.Calculator.CalculationValue(new string('*', fieldValueViewModel.Value.Length)));
					}
				}

				return new ReturnValue<CompleteFormResult, string>(CompleteFormResult.Success);
			}

			// Only the names before the last go through the FORM_REQUIREDFIELDMISSING template.
			// For A, B and C missing, the list is formatted A, formatted B, then plain C. With one
			// missing field, subList is empty, so the list is a newline followed by that name.
			var subList = requiredFields.Take(requiredFields.Count - 1).Select(x => string.Format(JargonManager.FORM_REQUIREDFIELDMISSING, x));
			var missingFields = string.Join("\n", subList) + "\n" + requiredFields.Last();
			var completeMessage = JargonManager.FORM_FOLLOWINGFIELDSAREREQUIRED + "\n" + missingFields;
			return new ReturnValue<CompleteFormResult, string>(CompleteFormResult.MissingFields, completeMessage);
		}

	}
}
