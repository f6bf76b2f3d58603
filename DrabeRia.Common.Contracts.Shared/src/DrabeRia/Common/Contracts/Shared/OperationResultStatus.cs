/*
 * Two-valued operation outcome; Success is 0, so it is the default value.
 */
namespace DrabeRia.Common.Contracts.Shared
{
    public enum OperationResultStatus
    {
        Success,
        Failure
    }
}
