namespace Mivoza.Pdf.Core.Xml
{
/// <summary>
/// A piece of XML text that is written out as it is, without being parsed.
/// </summary>
internal class XmlRawNode : XmlNode
{
private string rawXml;
internal XmlRawNode(string rawXml)
: base(new XmlName("#raw"))
{
this.rawXml = rawXml;
this.Type = XmlNodeType.Raw;
}
internal override void Save(System.Xml.XmlWriter writer)
{
writer.WriteRaw(rawXml);
}
}
}
