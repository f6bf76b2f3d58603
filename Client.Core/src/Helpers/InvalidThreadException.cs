using System;

namespace Client.Core.Helpers
{
    /// <summary>
    /// Thrown when code meant for the UI thread runs on a worker thread, or the other way round.
    /// </summary>
    public class InvalidThreadException : Exception
    {
        public InvalidThreadException(string message) : base(message)
        {
        }
    }
}
