using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using DrabeRia.Common.Contracts.Shared.Types;
using NavigationManager = Client.Core.BusinessLayer.NavigationManager;

namespace Mobile.UI.Pages.FormShare
{
	/// <summary>
	/// Shares the form, or opens it, as a PDF: of the pages typed as a range, or of the pages of a
	/// chosen print configuration. Typing a range and choosing a configuration exclude each other.
	/// </summary>
	public partial class FormShare
	{
		#region Variables
		FormViewModel form;
		List<PrintConfigDef> printConfigs;
		string pages = "";
		/// <summary>-1 when no print configuration is chosen, else its index.</summary>
		int itemSelected = -1;
		#endregion

		#region Overrides
		protected override void OnInitialized()
		{
			var pageParams = navigationManager.GetPageParameters(NavigationManager.Page.Share) as ShareFormParams;
			form = pageParams.Form;
			printConfigs = form.Template.PrintConfigs;
		}
		#endregion

		#region Print configurations
		/// <summary>
		/// Choosing a configuration clears the typed range; choosing the chosen one again clears
		/// the choice.
		/// </summary>
		void PrintConfigClicked(int position)
		{
			pages = "";
			itemSelected = position == itemSelected ? -1 : position;
		}

		/// <summary>Focusing the range box clears the chosen configuration.</summary>
		void ClearSelection()
		{
			itemSelected = -1;
		}
		#endregion

		#region Share
		/// <summary>
		/// A chosen configuration's pages take priority over the typed range. The PDF is made and
		/// handed on off the UI thread; its errors are shown by FormManager.
		/// </summary>
		void ShareFile(bool isDownload)
		{
			string pagesToPrint = itemSelected > -1 ? printConfigs[itemSelected].pages : pages;
			Threads.InvokeToWorkerThread(async () => await formManager.SharePdf(this, form, pagesToPrint, isDownload));
		}
		#endregion

		#region Injects
		[Inject] FormManager formManager { get; set; }
		[Inject] NavigationManager navigationManager { get; set; }
		#endregion
	}
}
