/*
 * Implements IProgress by ignoring every reported value, for callers that need a progress object.
 */
using System;

namespace Client.Core.ServiceAccessLayer.OfflineTransfer
{
    public class EmptyProgress<T> : IProgress<T>
    {
        public void Report(T value) { }
    }
}
