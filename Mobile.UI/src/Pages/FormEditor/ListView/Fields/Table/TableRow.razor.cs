/*
 * Renders one table row as a clickable header showing the row name, short preview texts of the
 * row's cells and an expand/collapse label. When expanded, it also renders one TableCell per
 * column for this row. The parent owns the expansion state: a click calls the SetExpanded
 * callback, and the new state comes back through IsExpanded on the next render. The row subscribes
 * to OnValueChanged on each of its own cells so the previews refresh, and unsubscribes in Dispose.
 */
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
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
	public class TableRow : ComponentBase, IDisposable
	{
		#region Binding

		[Parameter]
		public TableFieldOnSectionView FieldView { get; set; }

		[Parameter]
		public int RowNumber { get; set; }

		[Parameter]
		public bool IsExpanded { get; set; }

		[Parameter]
		public Action<int, bool> SetExpanded { get; set; }

		#endregion

		#region Layout
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "table-row");
			builder.AddAttribute(2, "b-bc36wmjx7h");

			builder.OpenElement(3, "div");
			builder.AddAttribute(4, "class", "table-row-header " + (IsExpanded ? "expanded" : "collapsed"));
			// A tabindex of -1 makes the header focusable from script while keeping it out of the
			// tab order.
			builder.AddAttribute(5, "tabindex", "-1");
			builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleExpanded));
			builder.AddAttribute(7, "b-bc36wmjx7h");
			builder.OpenElement(8, "span");
			builder.AddAttribute(9, "class", "table-row-name");
			builder.AddAttribute(10, "b-bc36wmjx7h");
			builder.AddContent(11, string.Format(JargonManager.TABLE_ROWNAME, RowNumber));
			builder.CloseElement();
			builder.AddMarkupContent(12, "\r\n        ");
			builder.OpenElement(13, "span");
			builder.AddAttribute(14, "class", "preview-values");
			builder.AddAttribute(15, "b-bc36wmjx7h");
			foreach (var previewValue in GetPreviewValues())
			{
				builder.OpenElement(16, "span");
				builder.AddAttribute(17, "class", "preview-value");
				builder.AddAttribute(18, "b-bc36wmjx7h");
				builder.AddContent(19, previewValue);
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.AddMarkupContent(20, "\r\n        ");
			// The toggle button has no handler of its own; its click bubbles up to the header's
			// onclick.
			builder.OpenElement(21, "button");
			builder.AddAttribute(22, "class", "link-button toggle-button");
			builder.AddAttribute(23, "b-bc36wmjx7h");
			builder.AddContent(24, IsExpanded ? JargonManager.TABLE_COLLAPSE : JargonManager.TABLE_EXPAND);
			builder.CloseElement();
			builder.CloseElement();

			if (IsExpanded)
			{
				builder.OpenElement(25, "div");
				builder.AddAttribute(26, "class", "table-row-body-wrapper");
				builder.AddAttribute(27, "b-bc36wmjx7h");
				builder.OpenElement(28, "div");
				builder.AddAttribute(29, "class", "table-row-body");
				builder.AddAttribute(30, "b-bc36wmjx7h");
				foreach (var column in FieldView.Columns)
				{
					builder.OpenComponent<TableCell>(31);
					// RowNumber is 1-based while ColumnCells is indexed from 0, so row 1 reads
					// cell 0 of each column.
					builder.AddComponentParameter(32, "FieldView", column.ColumnCells[RowNumber - 1]);
					builder.CloseComponent();
				}
				builder.CloseElement();
				builder.CloseElement();
			}

			builder.CloseElement();
		}
		#endregion

		#region Events
		protected override void OnInitialized()
		{
			// Only this row's cells are watched, one per column, picked by the same RowNumber - 1
			// index used for rendering.
			foreach (var x in FieldView.Columns.Select(x => x.ColumnCells[RowNumber-1]))
			{
				x.OnValueChanged += ApplyStateChange;
			}
		}
		#endregion

		#region Functions
		private void ApplyStateChange()
		{
			Threads.InvokeToUIThread(StateHasChanged);
		}

		private void ToggleExpanded()
		{
			// Asks the parent to flip the state; IsExpanded here changes only when the parent
			// re-renders and passes the new value.
			SetExpanded(RowNumber, !IsExpanded);
		}

		/// <summary>
		/// Builds one preview text per column in column order, dropping empty ones. For example, a
		/// StringValue showing "Pump", an ImageValue with no FileId and an unchecked CheckboxValue
		/// give ["Pump", "False"]. Value types not listed leave the text empty, so they are
		/// skipped.
		/// </summary>
		private List<string> GetPreviewValues()
		{
			var results = new List<string>();
			foreach (var column in FieldView.Columns)
			{
				var columnValue = "";
				var cell = column.ColumnCells[RowNumber-1];
				if (cell.Value is SignatureValue)
				{
					// A signature counts as present if it has either a file id or a non-empty
					// Value, and is then shown as the signature type label instead of its content.
					columnValue = ((SignatureValue)cell.Value).FileId.HasValue || !string.IsNullOrEmpty(((SignatureValue)cell.Value).Value) ? JargonManager.FIELDTYPE_SIGNATURE : "";
				}
				else if (cell.Value is StringValue)
				{
					columnValue = ((StringValue)cell.Value).DisplayText;
				}
				else if (cell.Value is CheckboxValue)
				{
					// bool.ToString gives "True" or "False", so a checkbox column always
					// contributes a preview, even when unchecked.
					columnValue = ((CheckboxValue)cell.Value).IsChecked.ToString();
				}
				else if (cell.Value is CheckboxGroupValue)
				{
					columnValue = ((CheckboxGroupValue)cell.Value).DisplayText;
				}
				else if (cell.Value is DateValue)
				{
					columnValue = ((DateValue)cell.Value).DisplayText;
				}
				else if (cell.Value is ImageValue)
				{
					columnValue = ((ImageValue)cell.Value).FileId.HasValue ? JargonManager.FIELDTYPE_IMAGE : "";
				}
				else if (cell.Value is GpsValue)
				{
					columnValue = ((GpsValue)cell.Value).DisplayText;
				}
				else if (cell.Value is SketchValue)
				{
					// A sketch counts as present if either its drawing file id or its file id is
					// set.
					columnValue = ((SketchValue)cell.Value).DrawFileId.HasValue || ((SketchValue)cell.Value).FileId.HasValue ? JargonManager.FIELDTYPE_SKETCH : "";
				}
				
				if (!string.IsNullOrEmpty(columnValue))
				{
					results.Add(columnValue);
				}
			}

			return results;
		}
		#endregion

		#region Dispose

		public void Dispose()
		{
			// Uses RowNumber as it stands at disposal to find the cells, matching the lookup in
			// OnInitialized so the same handlers are removed.
			foreach (var x in FieldView.Columns.Select(x => x.ColumnCells[RowNumber - 1]))
			{
				x.OnValueChanged -= ApplyStateChange;
			}
		}
		#endregion
	}
}
