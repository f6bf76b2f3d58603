namespace Client.Core.BusinessLayer.FormLayer.ViewModels;

/// <summary>
/// The types of groupings for required fields on a form
/// </summary>
public enum RequiredFieldGroupType
{
    /// <summary>
    /// Numbered explicitly so that persisted or compared values stay stable if members are
    /// reordered.
    /// </summary>
    Primary = 0,
    Secondary = 1,
    Unmapped = 2,
}
