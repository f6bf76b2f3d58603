/*
 * Declares running a function on a form's FormDef under a save lock keyed by form id, returning
 * its result.
 */
using System;
using DrabeRia.Common.Contracts.Shared.Types;

namespace Mobile.Core.Adapters;

public interface IFormManagerAdapter
{
    T WithSaveLock<T>(Guid formId, Func<FormDef, T> action);
}
