/*
 * Sets the ASN.1 SET tag on a DirectoryDictionary and otherwise behaves as the base;
 * UnregisterResource passes the stream straight through to it.
 */
namespace Mivoza.Pdf.NetStandard
{
    internal class SolutionLoader : DirectoryDictionary
    {
        internal SolutionLoader()
        {
            this.typetag = SolutionEditor.SET;
        }

        internal override void UnregisterResource(System.IO.Stream stream)
        {
            base.UnregisterResource(stream);
        }
    }
}
