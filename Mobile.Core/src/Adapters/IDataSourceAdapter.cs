/*
 * Declares removal of data sources from a UI cache, by one name or many names.
 */
using System.Collections.Generic;

namespace Mobile.Core.Adapters;

public interface IDataSourceAdapter
{
    void RemoveFromUiCache(string dataSourceName);
    void RemoveFromUiCache(IEnumerable<string> dataSourceNames);
}
