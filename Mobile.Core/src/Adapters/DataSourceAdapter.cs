/*
 * Forwards UI cache removals for data sources to the DataSourceManager, which is looked up through
 * the service locator on every access. The list overload removes the names one at a time.
 */
using Client.Core.BusinessLayer.DataSources;
using Client.Core.Helpers;
using System.Collections.Generic;

namespace Mobile.Core.Adapters
{
    public class DataSourceAdapter : IDataSourceAdapter
    {
        DataSourceManager _dataSourceManager => Client.Core.Helpers.Services.Get<DataSourceManager>();
        public void RemoveFromUiCache( string dataSourceName ) => _dataSourceManager.RemoveFromCache( dataSourceName );
        public void RemoveFromUiCache( IEnumerable<string> dataSourceNames )
        {
            foreach( var dataSourceName in dataSourceNames )
            {
                this.RemoveFromUiCache( dataSourceName );
            }
        }
    }
}
