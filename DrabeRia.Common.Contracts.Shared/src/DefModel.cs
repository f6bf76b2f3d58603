/*
 * Shared contract for definition types: every implementer exposes a settable Guid Id.
 */
using System;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    public interface DefModel
    {
        Guid Id { get; set; }
    }
}
