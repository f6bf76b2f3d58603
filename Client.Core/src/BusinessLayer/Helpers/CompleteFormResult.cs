namespace Client.Core.BusinessLayer.Helpers;

/// <summary>
/// Used to return results from a complete form - the result of asking to complete a form, or check the transitions
/// available for completing a form.
/// </summary>
public enum CompleteFormResult
{
    /// <summary>
    /// Only Success means completion went through; the other members explain why it did not.
    /// </summary>
    Success,
    AlreadyCompleted,
    MissingFields
}
