/*
 * Forwards database clearing straight to the injected database adapter, adding no logic of its
 * own.
 */
using Mobile.Core.Adapters;
using Mobile.Core.Data;

namespace Mobile.Core.Services
{
    public class DatabaseService : IDatabaseService
    {
        private readonly IDatabaseAdapter _databaseAdapter;

        public DatabaseService(IDatabaseAdapter databaseAdapter)
        {
            _databaseAdapter = databaseAdapter;
        }

        public void ClearDatabase()
        {
            _databaseAdapter.ClearDatabase();
        }
    }
}
