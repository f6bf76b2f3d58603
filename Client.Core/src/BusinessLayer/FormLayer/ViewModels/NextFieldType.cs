namespace Client.Core.BusinessLayer.FormLayer.ViewModels;

/// <summary>
/// Specifies how to move to the next field in the next element item definition. By default we assume it is by tab.
/// </summary>
public enum NextFieldType
{
	/// <summary>
	/// Tab is the first member and therefore the default value of this enum.
	/// </summary>
	Tab, //the user pressed tab.
	Return //the user pressed the return key.  Usually to go to the next line.
}
