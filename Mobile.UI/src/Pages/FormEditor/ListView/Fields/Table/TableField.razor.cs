/*
 * Renders a table field as a header with its name, an optional description and an
 * expand/collapse-all button. Below the header it shows one TableRow per active row, plus an
 * add-row button while spare rows remain. Every row's expansion flag is kept in the expanded
 * dictionary here. Each TableRow receives its flag and the SetExpanded callback, so toggling a row
 * updates this dictionary and re-renders this component. View-model events subscribed in
 * OnInitialized and removed in Dispose trigger re-renders.
 */
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using DrabeRia.Common.Contracts.Shared.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Mobile.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mobile.UI.Pages.FormEditor.ListView.Fields.Table
{
    public class TableField : ComponentBase, IDisposable
    {
		#region Binding

		[Parameter]
		public TableFieldOnSectionView FieldView { get; set; }
		/// <summary>
		/// Keyed by 1-based row number; IsExpanded reads a missing key as collapsed. Entries can
		/// exist for rows past ActiveRowCount, because ToggleExpandAll and AddRow write them in
		/// advance.
		/// </summary>
		private readonly Dictionary<int, bool> expanded = new();

		/// <summary>
		/// Counts entries for rows not currently shown too, and decides both the header button
		/// label and which way ToggleExpandAll goes.
		/// </summary>
		private bool isAnythingExpanded => expanded.Any(x => x.Value);

		#endregion

		#region Layout
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			if (!FieldView.IsVisible)
			{
				return;
			}

			// Blazor's diff matches output between renders by these literal sequence numbers, so
			// any new element needs its own unused number; the row loop reuses 28 to 32 for every
			// row.
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "style", "border-width: 2px; border-color: " + FieldView.DataLayoutPosition.BorderColor);
			builder.AddAttribute(2, "class", "position-view");
			builder.AddAttribute(3, "b-w4vgm7dbq0");

			builder.OpenElement(4, "div");
			builder.AddAttribute(5, "class", "position-header");
			builder.AddAttribute(6, "b-w4vgm7dbq0");
			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "field-name");
			builder.AddAttribute(9, "b-w4vgm7dbq0");
			builder.AddContent(10, FieldView.Name);
			builder.CloseElement();
			if (!string.IsNullOrEmpty(FieldView.Description))
			{
				builder.AddMarkupContent(11, "<div class=\"break\" b-w4vgm7dbq0></div>\r\n                ");
				builder.OpenElement(12, "div");
				builder.AddAttribute(13, "class", "field-description");
				builder.AddAttribute(14, "b-w4vgm7dbq0");
				builder.AddContent(15, FieldView.Description);
				builder.CloseElement();
			}
			if (FieldView.ActiveRowCount > 0)
			{
				builder.OpenElement(16, "button");
				builder.AddAttribute(17, "class", "link-button expand-collapse-all");
				builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleExpandAll));
				builder.AddAttribute(19, "b-w4vgm7dbq0");
				builder.AddContent(20, isAnythingExpanded ? JargonManager.TABLE_COLLAPSEALL : JargonManager.TABLE_EXPANDALL);
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.AddMarkupContent(21, "\r\n        ");

			builder.OpenElement(22, "div");
			builder.AddAttribute(23, "class", "field-value");
			builder.AddAttribute(24, "b-w4vgm7dbq0");
			builder.OpenElement(25, "div");
			builder.AddAttribute(26, "class", "field-value-table");
			builder.AddAttribute(27, "b-w4vgm7dbq0");
			for (var i = 0; i < FieldView.ActiveRowCount; i++)
			{
				builder.OpenComponent<TableRow>(28);
				builder.AddComponentParameter(29, "FieldView", FieldView);
				// Rows are numbered from 1, so with ActiveRowCount 3 the rows get 1, 2 and 3.
				builder.AddComponentParameter(30, "RowNumber", i + 1);
				builder.AddComponentParameter(31, "IsExpanded", IsExpanded(i + 1));
				builder.AddComponentParameter(32, "SetExpanded", new Action<int, bool>(SetExpanded));
				builder.CloseComponent();
			}
			if (FieldView.RowCount > FieldView.ActiveRowCount)
			{
				builder.OpenElement(33, "button");
				builder.AddAttribute(34, "class", "add-row link-button");
				builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddRow));
				builder.AddAttribute(36, "b-w4vgm7dbq0");
				builder.AddContent(37, JargonManager.TABLE_ADDROW);
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
		}
		#endregion

		#region Events
		protected override void OnInitialized()
		{
			FieldView.OnIsVisibleChanged += ApplyStateChange;
			FieldView.OnIsLockedChanged += ApplyStateChange;
			FieldView.OnBorderColorChanged += ApplyStateChange;

			FieldView.OnValueChanged += ApplyStateChange;
			FieldView.OnActiveRowCountChanged += ApplyStateChange;
		}
		#endregion

		#region Functions
		/// <summary>
		/// Writes every row up to RowCount, not only active ones, so rows added later open in the
		/// same state. No StateHasChanged call is needed because an EventCallback bound to this
		/// component re-renders it after the handler runs.
		/// </summary>
		private void ToggleExpandAll()
		{
			if (isAnythingExpanded)
			{
				for (var i = 0; i < FieldView.RowCount; i++)
				{
					expanded[i+1] = false;
				}
			}
			else
			{
				for (var i = 0; i < FieldView.RowCount; i++)
				{
					expanded[i + 1] = true;
				}
			}
		}

		private void SetExpanded(int rowNumber, bool isExpanded)
		{
			expanded[rowNumber] = isExpanded;
			StateHasChanged();
		}

		private bool IsExpanded(int rowNumber)
		{
			return expanded.ContainsKey(rowNumber) && expanded[rowNumber];
		}

		/// <summary>
		/// View-model handlers route StateHasChanged through Threads.InvokeToUIThread rather than
		/// calling it on the thread that raised the event.
		/// </summary>
		private void ApplyStateChange()
		{
			Threads.InvokeToUIThread(StateHasChanged);
		}

		/// <summary>
		/// The new row's number is taken from ActiveRowCount before FieldView.AddRow runs; with 2
		/// active rows, row 3 is marked expanded.
		/// </summary>
		private void AddRow()
		{
			//Add the row as expanded to make it clear where it has gone
			SetExpanded(FieldView.ActiveRowCount + 1, true);
			FieldView.AddRow();
		}
		#endregion

		#region Dispose

		/// <summary>
		/// Removes the same five handlers added in OnInitialized; the two lists must stay in step,
		/// or the view model keeps a reference to this disposed component.
		/// </summary>
		public void Dispose()
		{
			FieldView.OnIsVisibleChanged -= ApplyStateChange;
			FieldView.OnIsLockedChanged -= ApplyStateChange;
			FieldView.OnBorderColorChanged -= ApplyStateChange;

			FieldView.OnValueChanged -= ApplyStateChange;
			FieldView.OnActiveRowCountChanged -= ApplyStateChange;
		}
		#endregion
	}
}
