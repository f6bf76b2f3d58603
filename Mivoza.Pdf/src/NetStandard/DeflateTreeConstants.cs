namespace Mivoza.Pdf.NetStandard;

internal static class DeflateTreeConstants
{
    internal static readonly int categoryInstance = 15;
    internal static readonly int fontEnabled = 19;
    internal static readonly int userDataCollection = 30;
    internal static readonly int rootId = 256;
    internal static readonly int parentUrl = 29;
    /// <summary>
    /// Evaluates to 286; static initializers run in textual order, so this must stay below rootId
    /// and parentUrl.
    /// </summary>
    internal static readonly int pathPosition = rootId + 1 + parentUrl;
    internal static readonly int previousUri = 7;
    internal static readonly int optionsLength = 16;
    internal static readonly int outputDisposed = 17;
    internal static readonly int syncObjectToken = 18;
}
