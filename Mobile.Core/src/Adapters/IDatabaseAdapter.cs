/*
 * Declares raw SQL access: typed queries with or without positional parameters, bulk insert,
 * statements returning an int, clearing the database and storing a template thumbnail.
 */
using System;
using System.Collections.Generic;

namespace Mobile.Core.Adapters;

public interface IDatabaseAdapter
{
    IEnumerable<T> Query<T>(string sql) where T : class, new();
    IEnumerable<T> Query<T>(string sql, params object[] parameters) where T : class, new();
    int BulkInsert<T>(IEnumerable<T> data);
    int Execute(string sql);
    int Execute(string sql, params object[] parameters);
    void ClearDatabase();
    void UpdateTemplateThumbnail(Guid templateId, byte[] fileContent, string filename);
}
