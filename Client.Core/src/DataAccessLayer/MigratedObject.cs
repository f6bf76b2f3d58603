/*
 * SQLite record holding a serialized object in Def along with an integer Type; ToDef deserializes
 * Def as the type the caller names.
 */
using Newtonsoft.Json;
using SQLite;

namespace Client.Core.DataAccessLayer
{
    public class MigratedObject
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string Def { get; set; }

        public int Type { get; set; }

        public MigratedObject() {}

        /// <summary>
        /// T is chosen by the caller and is not checked against the stored Type.
        /// </summary>
        public T ToDef<T>()
        {
            return JsonConvert.DeserializeObject<T>(Def);
        }
    }
}
