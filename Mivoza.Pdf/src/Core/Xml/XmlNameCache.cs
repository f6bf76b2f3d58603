/*
 * Keeps one XmlName per distinct string, so repeated requests for the same string return the same
 * instance until Clear empties the cache.
 */
using System.Collections.Generic;
namespace Mivoza.Pdf.Core.Xml
{
internal class XmlNameCache
{
private Dictionary<string, XmlName> cache;
internal XmlNameCache()
{
cache = new Dictionary<string, XmlName>();
}
internal XmlName GetName(string name)
{
XmlName localArrayPosition = null;
if(cache.ContainsKey(name))
{
localArrayPosition = cache[name];
}
else
{
localArrayPosition = new XmlName(name);
cache[name] = localArrayPosition;
}
return localArrayPosition;
}
internal void Clear()
{
cache.Clear();
}
}
}
