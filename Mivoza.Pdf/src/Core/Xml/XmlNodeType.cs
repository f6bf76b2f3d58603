namespace Mivoza.Pdf.Core.Xml
{
    /// <summary>
    /// Kinds of nodes in the library's XML tree.
    /// </summary>
    internal enum XmlNodeType
    {
        Element = 0,
        Text = 1,
        Raw = 2
    }
}
