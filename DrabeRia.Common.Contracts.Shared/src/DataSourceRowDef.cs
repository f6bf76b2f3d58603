/*
 * Data-contract row of a data source: an id, an optional parent source id, a key column, a value,
 * a soft-delete flag and five index strings, all under short keys. Each index getter turns an
 * empty string into null, so with EmitDefaultValue false an empty index is left out of the output.
 */
using System;
using System.Runtime.Serialization;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    [DataContract]
    public class DataSourceRowDef
    {
        [DataMember]
        public virtual Guid Id { get; set; }
        /// <summary>
        /// Nullable, so a row with no DataSourceId omits the "ds" key entirely.
        /// </summary>
        [DataMember(Name = "ds", EmitDefaultValue = false)]
        public virtual Guid? DataSourceId { get; set; }
        [DataMember(Name = "k")]
        public virtual string KeyColumn { get; set; }
        [DataMember(Name = "v")]
        public virtual string Value { get; set; }
        /// <summary>
        /// The serializer works on this field directly; the setter below keeps only true and stores
        /// null for false or null, so "d" appears only for deleted rows.
        /// </summary>
        [DataMember(Name = "d", EmitDefaultValue = false)]
        private bool? _deleted = null;
        public virtual bool? Deleted
        {
            get { return _deleted; }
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
        /// <summary>
        /// The DataMember is on the property, so the serializer reads the getter: with Index1 = ""
        /// the getter returns null and key "1" is omitted. Index2 to Index5 follow the same rule
        /// under keys "2" to "5".
        /// </summary>
        private string _index1;
        [DataMember(Name = "1", EmitDefaultValue = false)]
        public virtual string Index1 
        {
            get { return !string.IsNullOrEmpty(_index1) ? _index1 : null; }
            set { this._index1 = value; }
        }
        private string _index2;
        [DataMember(Name = "2", EmitDefaultValue = false)]
        public virtual string Index2 
        {
            get { return !string.IsNullOrEmpty(_index2) ? _index2 : null; }
            set { this._index2 = value; }
        }
        private string _index3;
        [DataMember(Name = "3", EmitDefaultValue = false)]
        public virtual string Index3 
        {
            get { return !string.IsNullOrEmpty(_index3) ? _index3 : null; }
            set { this._index3 = value; }
        }
        private string _index4;
        [DataMember(Name = "4", EmitDefaultValue = false)]
        public virtual string Index4 
        {
            get { return !string.IsNullOrEmpty(_index4) ? _index4 : null; }
            set { this._index4 = value; }
        }
        private string _index5;
        [DataMember(Name = "5", EmitDefaultValue = false)]
        public virtual string Index5 
        {
            get { return !string.IsNullOrEmpty(_index5) ? _index5 : null; }
            set { this._index5 = value; }
        }
    }
}
