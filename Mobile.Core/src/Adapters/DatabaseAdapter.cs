/*
 * Exposes the legacy Database through IDatabaseAdapter, passing queries, bulk inserts, executes
 * and clearing straight through. The database is fetched from the service locator on each call.
 */
using Client.Core.DataLayer;
using Client.Core.Helpers;
using System;
using System.Collections.Generic;

namespace Mobile.Core.Adapters
{
    public class DatabaseAdapter : IDatabaseAdapter
    {
        Database _db => Client.Core.Helpers.Services.Get<Database>();
        public IEnumerable<T> Query<T>( string sql ) where T : class, new() => _db.Query<T>( sql );
        public IEnumerable<T> Query<T>( string sql, params object[] parameters ) where T : class, new() => _db.Query<T>( sql, parameters );
        public int BulkInsert<T>( IEnumerable<T> data ) => _db.BulkInsert<T>( data );
        public int Execute( string sql ) => _db.Execute( sql );
        public int Execute( string sql, params object[] parameters ) => _db.Execute( sql, parameters );
        public void ClearDatabase() => _db.ClearDatabase();
        /// <summary>
        /// Builds a partial legacy Template that carries only the id as a string, the thumbnail
        /// bytes and the path. That is all UpdateTemplateThumb receives.
        /// </summary>
        public void UpdateTemplateThumbnail( Guid templateId, byte[] fileContent, string filename )
        {
            var template = new Client.Core.DataAccessLayer.Template()
            {
                Id = templateId.ToString(),
                Thumb = fileContent,
                ThumbPath = filename
            };
            _db.UpdateTemplateThumb( template );
        }
    }
}
