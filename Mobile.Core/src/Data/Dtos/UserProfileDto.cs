using DrabeRia.Common.Contracts.Shared.Types;

namespace Mobile.Core.Data.Dtos
{
    /// <summary>
    /// Holds only the saved signatures; no other profile field is kept here.
    /// </summary>
    public class UserProfileDto
    {
        public SavedSignatures SavedSignatures { get; set; }
    }
}
