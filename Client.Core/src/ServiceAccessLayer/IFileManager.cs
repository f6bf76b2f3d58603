/*
 * Contract that takes a byte array and a name and returns a string.
 */
namespace Client.Core.ServiceAccessLayer;

public interface IFileManager
{
    string SaveLocalFile(byte[] data, string name);
}
