/*
 * Signals that the current user was deleted or deactivated; the message includes the user's ID.
 */
using System;

namespace Mobile.Core.Exceptions
{
    public class CurrentUserRemovedException : ApplicationException
    {
        public CurrentUserRemovedException(Guid userId, Exception? innerException = null)
            : base($"Current user deleted or deactivated: ID = {userId}", innerException)
        {
        }
    }
}
