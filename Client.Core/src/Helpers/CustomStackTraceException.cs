using System;

namespace Client.Core.Helpers
{
    /// <summary>
    /// Carries a stack trace captured elsewhere (the caller of a queued action).
    /// </summary>
    public class CustomStackTraceException : Exception
    {
        private readonly string stackTrace;

        public CustomStackTraceException(string message, string stackTrace) : base(message)
        {
            this.stackTrace = stackTrace;
        }

        public override string StackTrace => stackTrace;
    }
}
