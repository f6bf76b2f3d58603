/*
 * Holds three dotted-number string constants, two shared within the assembly, one private.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
    class XmlFileHelper
    {
        internal const string parentGenerator = "8.2.0.1";
        const string idLength = "8.2.0";
        internal const string previousKeywords = "8.2.0";
    }
}
