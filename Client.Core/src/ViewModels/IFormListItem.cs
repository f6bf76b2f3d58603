using System;

namespace Client.Core.ViewModels
{
    /// <summary>
    /// Defined a contract for implementaitons of form view models
    /// We can treat a FormEntryViewModel as both a list item and a more general "form information" object
    /// </summary>
	public interface IFormListItem
	{		
		/// <summary>
		/// Read-only here, so code that uses this contract cannot rename the form.
		/// </summary>
		String Name { get; }
	}
}
