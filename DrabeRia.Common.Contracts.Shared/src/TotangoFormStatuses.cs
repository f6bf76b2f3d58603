/*
 * Flags enum of powers of two, so statuses combine: Created | OpenedOnMobile is 3.
 */
using System;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    [Flags]
    public enum TotangoFormStatuses
    {
        NotSet = 0,
        Created = 1,
        OpenedOnMobile = 2,
        CompletedOnMobile = 4
    }
}
