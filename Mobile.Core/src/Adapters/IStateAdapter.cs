/*
 * Exposes the id of the form currently being edited, or null when there is none.
 */
using System;

namespace Mobile.Core.Adapters;

public interface IStateAdapter
{
    Guid? FormIdBeingEdited { get; }
}
