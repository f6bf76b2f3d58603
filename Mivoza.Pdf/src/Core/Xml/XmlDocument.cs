using System.Collections.Generic;
using System.IO;

namespace Mivoza.Pdf.Core.Xml
{
/// <summary>
/// Loads XML into the library's tree of XmlNode objects. White space between elements, comments,
/// processing instructions and document type declarations are dropped. The rules of any style
/// elements are collected in Css, keyed by selector.
/// </summary>
internal class XmlDocument
{
private XmlNode root;
private Dictionary<string, Dictionary<string, string>> css;
internal XmlDocument()
{
}
internal XmlNode Root
{
get { return root; }
set { root = value; }
}
/// <summary>
/// The declarations of the style sheet rules by selector, for example ".st0" or "rect"; null
/// when the document has no style element.
/// </summary>
internal Dictionary<string, Dictionary<string, string>> Css
{
get { return css; }
}
internal void Load(Stream stream)
{
System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
settings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
settings.XmlResolver = null;
settings.IgnoreComments = true;
settings.IgnoreProcessingInstructions = true;
settings.IgnoreWhitespace = true;
settings.CheckCharacters = false;
Dictionary<string, XmlName> names = new Dictionary<string, XmlName>();
XmlNode current = null;
root = null;
css = null;
using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stream, settings))
{
while (reader.Read())
{
switch (reader.NodeType)
{
case System.Xml.XmlNodeType.Element:
XmlNode element = new XmlNode(GetName(names, reader.Name));
element.Document = this;
if (reader.Prefix.Length > 0)
{
element.XmlNamespace = GetName(names, "xmlns:" + reader.Prefix);
}
bool isEmpty = reader.IsEmptyElement;
if (reader.MoveToFirstAttribute())
{
do
{
element.Attributes[GetName(names, reader.Name)] = reader.Value;
}
while (reader.MoveToNextAttribute());
reader.MoveToElement();
}
if (current == null)
{
root = element;
}
else
{
current.ChildNodes.Add(element);
element.ParentNode = current;
}
if (!isEmpty)
{
current = element;
}
break;
case System.Xml.XmlNodeType.EndElement:
if (current != null)
{
current = current.ParentNode;
}
break;
case System.Xml.XmlNodeType.Text:
case System.Xml.XmlNodeType.CDATA:
case System.Xml.XmlNodeType.SignificantWhitespace:
if (current != null)
{
XmlNode text = new XmlNode(reader.Value, this);
current.ChildNodes.Add(text);
text.ParentNode = current;
}
break;
}
}
}
if (root != null)
{
CollectStyles(root);
}
}
private static XmlName GetName(Dictionary<string, XmlName> names, string name)
{
XmlName result;
if (!names.TryGetValue(name, out result))
{
result = new XmlName(name);
names[name] = result;
}
return result;
}
private void CollectStyles(XmlNode node)
{
for (int i = 0; i < node.ChildNodes.Count; i++)
{
XmlNode child = node.ChildNodes[i];
if (child.Type != XmlNodeType.Element)
{
continue;
}
if (child.Name.LocalName == "style")
{
ParseStyleSheet(child.Content);
}
else
{
CollectStyles(child);
}
}
}
/// <summary>
/// Reads rules of the form "selector, selector { name: value; ... }". A selector that appears
/// again adds to and overrides the declarations it already has.
/// </summary>
private void ParseStyleSheet(string text)
{
if (string.IsNullOrEmpty(text))
{
return;
}
int position = 0;
while (position < text.Length)
{
int commentStart = text.IndexOf("/*", position, System.StringComparison.Ordinal);
int open = text.IndexOf('{', position);
if (open < 0)
{
break;
}
if (commentStart >= 0 && commentStart < open)
{
int commentEnd = text.IndexOf("*/", commentStart + 2, System.StringComparison.Ordinal);
position = commentEnd < 0 ? text.Length : commentEnd + 2;
continue;
}
int close = text.IndexOf('}', open + 1);
if (close < 0)
{
close = text.Length;
}
string selectors = text.Substring(position, open - position);
Dictionary<string, string> declarations = ParseDeclarations(text.Substring(open + 1, close - open - 1));
foreach (string selector in selectors.Split(','))
{
string key = selector.Trim();
if (key.Length == 0)
{
continue;
}
if (css == null)
{
css = new Dictionary<string, Dictionary<string, string>>();
}
Dictionary<string, string> existing;
if (!css.TryGetValue(key, out existing))
{
existing = new Dictionary<string, string>();
css[key] = existing;
}
foreach (KeyValuePair<string, string> declaration in declarations)
{
existing[declaration.Key] = declaration.Value;
}
}
position = close + 1;
}
}
/// <summary>
/// Splits "name: value; name: value" into its declarations; names and values are trimmed.
/// </summary>
internal static Dictionary<string, string> ParseDeclarations(string text)
{
Dictionary<string, string> result = new Dictionary<string, string>();
foreach (string part in text.Split(';'))
{
int colon = part.IndexOf(':');
if (colon <= 0)
{
continue;
}
string key = part.Substring(0, colon).Trim();
if (key.Length > 0)
{
result[key] = part.Substring(colon + 1).Trim();
}
}
return result;
}
}
}
