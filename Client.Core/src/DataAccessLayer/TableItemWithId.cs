using Newtonsoft.Json;

namespace Client.Core.DataAccessLayer;


/// <summary>
/// An interface defining a base type for an entity in the local store. This make use of the fact that most of the entitites have an Id with a specific attribute tag
/// </summary>
public interface TableItemWithId<T> where T : class
{
    /// <summary>
    /// The id of the enity being stored. In most cases this is a guid that is assigned at entity creation either by the server or the client.
    /// </summary>
    string Id { get; set; }
    
    /// <summary>
    /// A flag denoting if the entity has been deleted. Most entities are a soft delete. This is just a flag that get ignored when doing most queries.
    /// </summary>
    bool? Deleted { get; set; }

    //You can't do restrictions on generic types. For most entites T is the type of the entity(TableItemWithId<FormItem> => FormItem). However there may be a scenario in the future where 
    //a replacement entity is created to keep similar entites is a separate storage(TableItemWithId<FormDeviceItem> => FormItemDeviceLocal)
    
    /// <summary>
    /// Copy the data from source (via reflection) into self.  Will not copy the ID field.
    /// </summary>
    /// <param name="source">The instance to copy from. of Type T</param>
    void CopyToSelf(T source);
}
