using System.Collections.Generic;
using System.Text;

namespace Mivoza.Pdf.Core.Xml
{
/// <summary>
/// An element or text node of the library's XML tree. Links are set both ways by the code that
/// builds the tree: a child is in its parent's ChildNodes and names the parent in ParentNode.
/// </summary>
internal class XmlNode
{
private XmlName name;
private Dictionary<XmlName, string> attributes;
private List<XmlNode> childNodes;
private XmlNode parentNode;
private XmlName xmlNamespace;
private XmlDocument document;
private XmlNodeType type;
private string content;
private static readonly XmlName textName = new XmlName("#text");
internal XmlNode(XmlName name)
{
this.name = name;
this.type = XmlNodeType.Element;
this.attributes = new Dictionary<XmlName, string>();
this.childNodes = new List<XmlNode>();
}
/// <summary>
/// Makes a text node holding the given text.
/// </summary>
internal XmlNode(string text, XmlDocument document)
: this(textName)
{
this.type = XmlNodeType.Text;
this.content = text;
this.document = document;
}
internal XmlName Name
{
get { return name; }
}
internal XmlNodeType Type
{
get { return type; }
set { type = value; }
}
internal Dictionary<XmlName, string> Attributes
{
get { return attributes; }
set { attributes = value; }
}
internal List<XmlNode> ChildNodes
{
get { return childNodes; }
}
internal XmlNode ParentNode
{
get { return parentNode; }
set { parentNode = value; }
}
/// <summary>
/// The xmlns attribute that declares the namespace of this element, when known.
/// </summary>
internal XmlName XmlNamespace
{
get { return xmlNamespace; }
set { xmlNamespace = value; }
}
internal XmlDocument Document
{
get { return document; }
set { document = value; }
}
/// <summary>
/// The text of a text node; for an element, the text of its text children joined, or the text
/// set on it. Setting the text of an element replaces its text children.
/// </summary>
internal string Content
{
get
{
if (type != XmlNodeType.Element)
{
return content;
}
StringBuilder text = null;
for (int i = 0; i < childNodes.Count; i++)
{
if (childNodes[i].type == XmlNodeType.Text)
{
if (text == null)
{
text = new StringBuilder();
}
text.Append(childNodes[i].content);
}
}
return text != null ? text.ToString() : content;
}
set
{
if (type == XmlNodeType.Element)
{
childNodes.RemoveAll(delegate (XmlNode child) { return child.type == XmlNodeType.Text; });
}
content = value;
}
}
/// <summary>
/// The declarations of the style attribute, such as "fill:red; stroke:blue", by property name.
/// </summary>
internal Dictionary<string, string> Style
{
get
{
string style;
if (attributes == null || !attributes.TryGetValue(new XmlName("style"), out style))
{
return null;
}
return XmlDocument.ParseDeclarations(style);
}
}
/// <summary>
/// The first child element with the given name, or null.
/// </summary>
internal XmlNode SelectSingleNode(string nodeName)
{
for (int i = 0; i < childNodes.Count; i++)
{
if (childNodes[i].type == XmlNodeType.Element && childNodes[i].name.Value == nodeName)
{
return childNodes[i];
}
}
return null;
}
/// <summary>
/// The first child element with the given name that has the attribute; with a value given, the
/// attribute must also have that value.
/// </summary>
internal XmlNode SelectSingleNode(string nodeName, string attributeName, string attributeValue)
{
XmlName attribute = new XmlName(attributeName);
for (int i = 0; i < childNodes.Count; i++)
{
XmlNode child = childNodes[i];
string value;
if (child.type == XmlNodeType.Element && child.name.Value == nodeName && child.attributes != null && child.attributes.TryGetValue(attribute, out value))
{
if (attributeValue == null || attributeValue == value)
{
return child;
}
}
}
return null;
}
/// <summary>
/// Every child element with the given name, in document order.
/// </summary>
internal List<XmlNode> SelectNodes(string nodeName)
{
List<XmlNode> result = new List<XmlNode>();
for (int i = 0; i < childNodes.Count; i++)
{
if (childNodes[i].type == XmlNodeType.Element && childNodes[i].name.Value == nodeName)
{
result.Add(childNodes[i]);
}
}
return result;
}
/// <summary>
/// Writes this node and everything below it. Prefixes are bound to the namespaces that the
/// xmlns attributes of this node and its ancestors declare.
/// </summary>
internal virtual void Save(System.Xml.XmlWriter writer)
{
if (type == XmlNodeType.Text)
{
writer.WriteString(content);
return;
}
string ns = LookupNamespace(name.Prefix);
if (name.Prefix.Length > 0 && ns == null)
{
writer.WriteStartElement(name.LocalName);
}
else
{
writer.WriteStartElement(name.Prefix, name.LocalName, ns ?? string.Empty);
}
if (attributes != null)
{
foreach (KeyValuePair<XmlName, string> attribute in attributes)
{
XmlName attributeName = attribute.Key;
if (attributeName.Value == "xmlns")
{
writer.WriteAttributeString("xmlns", attribute.Value);
}
else if (attributeName.Prefix == "xmlns")
{
writer.WriteAttributeString("xmlns", attributeName.LocalName, null, attribute.Value);
}
else if (attributeName.Prefix.Length > 0)
{
string attributeNamespace = attributeName.Prefix == "xml" ? "http://www.w3.org/XML/1998/namespace" : LookupNamespace(attributeName.Prefix);
if (attributeNamespace != null)
{
writer.WriteAttributeString(attributeName.Prefix, attributeName.LocalName, attributeNamespace, attribute.Value);
}
else
{
writer.WriteAttributeString(attributeName.LocalName, attribute.Value);
}
}
else
{
writer.WriteAttributeString(attributeName.Value, attribute.Value);
}
}
}
if (content != null)
{
writer.WriteString(content);
}
for (int i = 0; i < childNodes.Count; i++)
{
childNodes[i].Save(writer);
}
writer.WriteEndElement();
}
private string LookupNamespace(string prefix)
{
XmlName declaration = new XmlName(prefix.Length > 0 ? "xmlns:" + prefix : "xmlns");
for (XmlNode node = this; node != null; node = node.parentNode)
{
string value;
if (node.attributes != null && node.attributes.TryGetValue(declaration, out value))
{
return value;
}
}
return null;
}
}
}
