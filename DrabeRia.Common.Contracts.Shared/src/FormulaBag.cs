using System.Collections.Generic;
using Newtonsoft.Json;

namespace DrabeRia.Common.Contracts.Shared.Types
{
    // Making this a dictionary to allow for arrays, but a class so we can have polymorphic behavior to expr lang can still serialize the dictionary 
    [JsonArray]
    public class FormulaBag : Dictionary<string, string>
    {
    }
}
