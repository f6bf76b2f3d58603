/*
 * Expected response content: none, string or stream; None is the default.
 */
namespace Client.Core.ServiceAccessLayer.WebServices;


public enum ExpectedContentType
{
    None,
    String,
    Stream,
}
