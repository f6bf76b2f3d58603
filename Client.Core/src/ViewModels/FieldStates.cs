/*
 * Field enabled state; Enabled is zero, so it is the default.
 */
namespace Client.Core.ViewModels
{
    public enum FieldStates
    {
        Enabled,
        Disabled
    }
}
