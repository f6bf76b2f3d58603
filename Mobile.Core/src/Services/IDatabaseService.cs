/*
 * Exposes a single operation that clears the local database.
 */
namespace Mobile.Core.Services;

public interface IDatabaseService
{
    void ClearDatabase();
}
