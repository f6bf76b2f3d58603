/*
 * Delegate signature for handlers taking a sender and ObjectReceivedEventArgs.
 */
namespace Client.Core.Helpers;

public delegate void ObjectReceivedEventHandler(object sender, ObjectReceivedEventArgs e);
