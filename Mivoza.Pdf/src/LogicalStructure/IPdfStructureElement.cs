namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// The root of a structure tree: a single structure element or a collection of them.
    /// </summary>
    public interface IPdfStructureElement
    {
    }
}
