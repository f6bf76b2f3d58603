using System;

namespace Mivoza.Pdf.Core.Xml
{
/// <summary>
/// A qualified XML name such as "rdf:Description". Two names are equal when their text is equal,
/// so a name made with new can be looked up in attributes keyed by cached names.
/// </summary>
internal class XmlName
{
private string value;
private string prefix;
private string localName;
internal XmlName(string name)
{
if (name == null)
{
throw new ArgumentNullException("name");
}
value = name;
int colon = name.IndexOf(':');
if (colon >= 0)
{
prefix = name.Substring(0, colon);
localName = name.Substring(colon + 1);
}
else
{
prefix = string.Empty;
localName = name;
}
}
internal string Value
{
get { return value; }
}
internal string Prefix
{
get { return prefix; }
}
internal string LocalName
{
get { return localName; }
}
public override bool Equals(object obj)
{
XmlName other = obj as XmlName;
return other != null && other.value == value;
}
public override int GetHashCode()
{
return value.GetHashCode();
}
public override string ToString()
{
return value;
}
}
}
