/*
 * User settings holding a SavedSignatures value, which is null until assigned.
 */
namespace DrabeRia.Common.Contracts.Shared.Types
{
    public class UserSettings
    {
        public SavedSignatures SavedSignatures { get; set; }
    }
}
