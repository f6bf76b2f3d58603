/*
 * Pairs a machine-readable error code with its human-readable message.
 */
namespace DrabeRia.Common.Utilities
{
    public class ErrorCode
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }
}
