/*
 * Three-way outcome code; Success is zero, so it is the default.
 */
namespace Client.Core.Helpers;

public enum Result
{
    Success,
    Failure,
    FailureWithValue
}
