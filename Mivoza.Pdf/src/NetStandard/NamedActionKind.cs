namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Defines the kinds of named actions.
    /// </summary>
    internal enum NamedActionKind
    {
        /// <summary>
        /// Values are zero-based in declaration order; reordering them changes stored numbers.
        /// </summary>
        NextPage = 0,

        PreviousPage,

        FirstPage,

        LastPage,

        Custom,
    }
}
