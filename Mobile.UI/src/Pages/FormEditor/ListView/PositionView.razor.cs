/*
 * Renders one field row and re-renders it on the UI thread when the field's visibility, border
 * colour, lock state or value changes, or when the form highlights this field. Dispose detaches
 * the same handlers. Static type lists decide which fields get the clear and expand buttons, and
 * clearing pushes a null value into the calculation on a worker thread.
 */
using System;
using System.Collections.Generic;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Calculation;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using DrabeRia.Common.Contracts.Shared.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Mobile.UI.Pages.FormEditor.ListView.Fields;

namespace Mobile.UI.Pages.FormEditor.ListView;

public partial class PositionView : ComponentBase, IDisposable
{
	[Parameter]
	public FieldOnSectionView FieldView { get; set; }
	public bool IsExpanded { get; set; }
	[Inject]
	private FormManager formManager { get; set; }

	/// <summary>
	/// This list is shared by all instances, and a field can show the clear button only if its type
	/// is listed here.
	/// </summary>
	public static List<FieldType> FieldTypesAllowedToClear = new()
	{
		FieldType.CheckBoxGroup, FieldType.Database,
		FieldType.Date, FieldType.DateTime,
		FieldType.DropDown, FieldType.GPS,
		FieldType.Image, FieldType.Signature,
		FieldType.eSignature, FieldType.eSignatureInitials,
		FieldType.Time
	};
	public static List<FieldType> FieldTypesAllowedToExpand = new()
	{
		FieldType.TextArea
	};

	protected override void OnInitialized()
	{
		FieldView.OnIsVisibleChanged += ApplyStateChange;
		FieldView.OnBorderColorChanged += ApplyStateChange;
		FieldView.OnIsLockedChanged += ApplyStateChange;
		FieldView.OnValueChanged += ApplyStateChange;
		formManager.CurrentForm.OnHighlightedFieldChanged += OnHighlightedFieldChanged;
	}

	private void ApplyStateChange()
	{
		// Handlers may be raised off the UI thread (clearing runs on a worker thread), so
		// StateHasChanged is marshalled back to the UI thread.
		Threads.InvokeToUIThread(StateHasChanged);
	}

	private void ClearClicked()
	{
		Threads.InvokeToWorkerThread(async () => await FieldView.FieldValueViewModel.SendToCalc((CalculationFieldValue)null));
	}

	/// <summary>
	/// All three checks must pass: an unlocked Date field with a value shows the button, while an
	/// empty or locked one does not. A null FieldValueViewModel counts as empty.
	/// </summary>
	private bool ShouldShowClear()
	{
		if (!FieldTypesAllowedToClear.Contains(FieldView.FieldType))
			return false;
		if (string.IsNullOrEmpty(FieldView.FieldValueViewModel?.Value))
			return false;
		if (FieldView.IsLocked)
			return false;
		return true;
	}

	private void ToggleExpanded()
	{
		IsExpanded = !IsExpanded;
	}

	private bool ShouldShowExpand()
	{
		if (!FieldTypesAllowedToExpand.Contains(FieldView.FieldType))
			return false;
		return true;
	}

	private void OnHighlightedFieldChanged()
	{
		// Only the row whose field is now highlighted re-renders. With no highlighted field, the
		// null-conditional yields null and nothing happens.
		if (formManager.CurrentForm.HighlightedField?.FieldOnSectionView == FieldView)
		{
			Threads.InvokeToUIThread(StateHasChanged);
		}
	}

	public void Dispose()
	{
		FieldView.OnIsVisibleChanged -= ApplyStateChange;
		FieldView.OnBorderColorChanged -= ApplyStateChange;
		FieldView.OnIsLockedChanged -= ApplyStateChange;
		FieldView.OnValueChanged -= ApplyStateChange;
		// CurrentForm can be null at teardown, so unsubscribing is guarded.
		if (formManager.CurrentForm is not null)
			formManager.CurrentForm.OnHighlightedFieldChanged -= OnHighlightedFieldChanged;
	}
}
