/*
 * Contract exposing a settable object-keyed dictionary that carries context to implementers.
 */
using System.Collections.Generic;
namespace Client.Core.BusinessLayer;

public interface INeedsContext
{
    Dictionary<object, object> Context { get; set; }
}
