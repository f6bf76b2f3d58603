namespace Mivoza.Pdf.NetStandard
{
    internal sealed class StreamLayout : System.Collections.Generic.List<GroupSite>
    {
        internal StreamLayout(ContextDictionary space)
        {
        }
    }
}
