/*
 * Declares one Emit method that takes any object as the event arguments.
 */
namespace Mobile.Core.Adapters;

public interface IEventAdapter
{
    void Emit(object args);
}
