/*
 * Gives repositories shared query and command helpers over an IDatabaseAdapter. Parameters come in
 * two styles: an object converted by SqlParams.ToSqlParameters together with the SQL text, or
 * values passed positionally.
 */
using Microsoft.Extensions.Logging;
using System.Web;
using SQLite;
using DrabeRia.Common.Contracts.Template.Dtos;

namespace Mobile.Core.Data;

public abstract class RepositoryBase : IRepository
{
    public RepositoryBase(ILogger logger, Adapters.IDatabaseAdapter dbAdapter)
    {
        Logger = logger;
        Adapter = dbAdapter;
    }

    protected ILogger Logger { get; }
    protected Core.Adapters.IDatabaseAdapter Adapter { get; }

    
    public int BulkInsert<T>(IEnumerable<T> data) => Adapter.BulkInsert(data);

    /// <summary>
    /// A null parameters object runs the SQL with no arguments instead of converting anything.
    /// </summary>
    protected int Execute(string sql, object parameters = null)
    {
        return parameters == null ? Adapter.Execute(sql) : Adapter.Execute(sql, SqlParams.ToSqlParameters(parameters, sql));
    }

    protected int ExecuteWithParams(string sql, params object[] parameters)
    {
        return Adapter.Execute(sql, parameters);
    }
    
    /// <summary>
    /// Returns null when no row matches, through FirstOrDefault on the class type.
    /// </summary>
    protected T GetOne<T>(string sql, object parameters = null) where T : class, new()
    {
        return parameters == null ? Adapter.Query<T>(sql).FirstOrDefault() : Adapter.Query<T>(sql, SqlParams.ToSqlParameters(parameters, sql)).FirstOrDefault();
    }

    protected IEnumerable<T> GetMany<T>(string sql, object parameters = null) where T : class, new()
    {
        return parameters == null ? Adapter.Query<T>(sql) : Adapter.Query<T>(sql, SqlParams.ToSqlParameters(parameters, sql));
    }

    protected T GetOneWithParams<T>(string sql, params object[] parameters) where T : class, new()
    {
        return Adapter.Query<T>(sql, parameters).FirstOrDefault();
    }

    protected IEnumerable<T> GetManyWithParams<T>(string sql, params object[] parameters) where T : class, new()
    {
        return Adapter.Query<T>(sql, parameters);
    }
}
