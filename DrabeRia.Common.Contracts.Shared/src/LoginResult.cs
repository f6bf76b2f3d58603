/*
 * Login outcome codes with fixed numbers; Success is 0, the default value.
 */
namespace DrabeRia.Common.Contracts.Shared.Types
{
    public enum LoginResult
    {
        Success = 0,

        DeviceInUse = 1,

        SSOUsernameMismatch = 2,

        UserNameUserIdMismatch = 3
    }
}
