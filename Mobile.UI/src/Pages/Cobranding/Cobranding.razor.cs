/*
 * Adds an injected FileManager property to the partial Cobranding page component class.
 */
using Microsoft.AspNetCore.Components;
using Client.Core.BusinessLayer;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Mobile.Common.Helpers;

namespace Mobile.UI.Pages.Cobranding
{
    public partial class Cobranding
    {
		#region Injects
		[Inject] FileManager fileManager { get; set; }
		#endregion
	}
}
