/*
 * Data-contract record for a data source whose column layout is kept as one JSON string in
 * ColumnNames. Two static helpers parse that string: GetColumnNamesToDatabaseIndexes reads every
 * top-level key except "_indexes" as a column name with an integer index, and
 * GetColumnNamesToIndexes reads only the nested "_indexes" object as string-to-string pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    [DataContract]
    public class DataSourceDef
    {
        [DataMember]
        public virtual Guid Id { get; set; }
        [DataMember(Name = "n")]
        public virtual string Name { get; set; }
        [DataMember(Name = "c")]
        public virtual string ColumnNames { get; set; }
        [DataMember(Name = "cl")]
        public virtual bool CopyLocal { get; set; }
        [DataMember(Name = "r", EmitDefaultValue = false)]
        public virtual List<DataSourceRowDef> Rows { get; set; }
        /// <summary>
        /// DataMember sits on the private field, so the serializer reads and writes _deleted
        /// directly; with EmitDefaultValue false, "d" is written only when it holds a value.
        /// </summary>
        [DataMember(Name = "d", EmitDefaultValue = false)]
        private bool? _deleted = null;
        public virtual bool? Deleted
        {
            get { return _deleted; }
            // Any value other than true, false included, is stored as null, so the getter yields
            // true or null and never false.
            set
            {
                if (value == true)
                {
                    _deleted = true;
                }
                else
                {
                    _deleted = null;
                }
            }
        }

        public static Dictionary<string, int> GetColumnNamesToDatabaseIndexes(string columnNames)
        {
            var map = new Dictionary<string, int>();
            // A null argument is replaced by an empty string, and whenever deserialization yields
            // null an empty map is returned.
            var columnJson = JsonConvert.DeserializeObject<Dictionary<string, object>>(columnNames ?? "");
            if (columnJson == null)
                return map;

            foreach (var column in columnJson.Where(x => x.Key != "_indexes"))
            {
                // Keeps only the first column enumerated for each index: {"A":0,"B":1,"C":0} gives
                // A→0 and B→1, and C is dropped. A value that Convert.ToInt32 cannot convert
                // throws.
                if (!map.ContainsValue(Convert.ToInt32(column.Value)))
                {
                    map.Add(column.Key, Convert.ToInt32(column.Value));
                }
            }
            return map;
        }

        public static Dictionary<string, string> GetColumnNamesToIndexes(string columnNames)
        {
            var columnJson = JsonConvert.DeserializeObject<Dictionary<string, object>>(columnNames ?? "");
            if (columnJson == null)
                return new Dictionary<string, string>();

            // Takes the "_indexes" entry, turns its value back into JSON text and parses it as
            // string pairs; without that key DefaultIfEmpty supplies an empty dictionary, so
            // {"A":0} gives {} and {"_indexes":{"A":"1"}} gives A→"1".
            var map = columnJson
                .Where(x => x.Key == "_indexes")
                .Select(x => JsonConvert.DeserializeObject<Dictionary<string, string>>(x.Value.ToString()))
                .DefaultIfEmpty(new Dictionary<string, string>())
                .First();

            return map;
        }
    }
}
