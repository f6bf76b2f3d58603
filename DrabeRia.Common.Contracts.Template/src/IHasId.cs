/*
 * Lets any type expose a settable Guid identifier, as FileDto does.
 */
using System;

namespace DrabeRia.Common.Contracts.Template
{
    public interface IHasId
    {
        Guid Id { get; set; }
    }
}
