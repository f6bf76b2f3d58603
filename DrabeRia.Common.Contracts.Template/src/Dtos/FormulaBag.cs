/*
 * A string-to-string dictionary that Newtonsoft.Json writes as a JSON array rather than an object,
 * with copying to and from plain dictionaries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DrabeRia.Common.Contracts.Template.Dtos;

[JsonArray]
public class FormulaBag : Dictionary<string, string>
{
    /// <summary>
    /// A null source yields an empty bag instead of throwing.
    /// </summary>
    public FormulaBag(IDictionary<string, string> data)
    {
        if (data != null)
        {
            foreach (var item in data)
            {
                Add(item.Key, item.Value);
            }
        }
    }

    public FormulaBag()
    {
            
    }

    /// <summary>
    /// Returns a separate plain Dictionary, so later edits to it leave the bag untouched.
    /// </summary>
    public IDictionary<string, string> ToDictionary()
    {
        var result = new Dictionary<string, string>();
        foreach (var item in this)
        {
            result.Add(item.Key, item.Value);
        }
        return result;
    }
}
