namespace Client.Core.ViewModels;

public interface ITransferTargetViewModel
{
    /// <summary>
    /// Both Id and Name can be set through this interface.
    /// </summary>
    string Id { get; set; }

    string Name { get; set; }
    
    /// <summary>
    /// Adds the groupings by letter to all sections of transfer dialogue
    /// </summary>
    string GroupByLetter { get; }
}
