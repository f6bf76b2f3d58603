using DrabeRia.Common.Contracts.Shared.Types;
using SQLite;

namespace Client.Core.DataAccessLayer
{
    /// <summary>
    /// Per-language text override for a key; Deleted is true only when the source's Deleted is true.
    /// </summary>
    public class JargonException
    {
        [PrimaryKey]
        public string Id { get; set; }

        [Indexed]
        public string Key { get; set; }

        public string Value { get; set; }

        public string Language { get; set; }

        public bool Deleted { get; set; }

        public JargonException() {}

        public JargonException(JargonExceptionDef source)
        {
            Id = source.Id.ToString();
            Key = source.JargonKey;
            Value = source.Value;
            Language = source.Language;
            Deleted = source.Deleted == true;
        }
    }
}
