/*
 * Lets Json.NET build a concrete U wherever it must create a T, and records each created object in
 * a shared list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Client.Core.BusinessLayer
{
    public class SimpleConverter<T, U> : CustomCreationConverter<T> where U : T, new()
    {
        public Dictionary<object, object> context;


        public List<object> entityList;

        public SimpleConverter(List<object> entityList)
        {
            this.entityList = entityList;
        }

        public override T Create(System.Type objectType)
        {
            var retval = new U();
            // The caller's list receives objects in creation order.
            entityList.Add(retval);
            return retval;
        }
    }
}
