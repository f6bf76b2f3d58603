/*
 * Log severities ordered from Critical, zero, down to Debug, four.
 */
namespace Client.Core.ServiceAccessLayer
{
	public enum LogLevel
	{
        Critical,
        Error,
        Warning,
        Info,
        Debug
	}
}
