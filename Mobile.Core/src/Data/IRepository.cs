/*
 * Base repository contract: bulk insert of any sequence, returning an int.
 */
using System.Collections.Generic;

namespace Mobile.Core.Data;

public interface IRepository
{
    int BulkInsert<T>(IEnumerable<T> data);
}
