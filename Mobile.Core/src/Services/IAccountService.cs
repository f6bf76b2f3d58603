/*
 * Stores account data: the client (asynchronously) and string-keyed feature and setting
 * dictionaries; GetClient reads the client back.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Mobile.Core.Data.Dtos;

namespace Mobile.Core.Services;

public interface IAccountService
{
    Task SaveClient(ClientDto client);
    ClientDto GetClient();
    void SaveFeatures(IDictionary<string, object> features);
    void SaveSettings(IDictionary<string, object> settings);
}
