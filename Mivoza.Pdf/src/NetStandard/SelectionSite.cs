/*
 * Field container that ReadExtendedMetrics fills in declaration order: unsigned 16-bit values
 * around a 12-byte block, then seven signed 16-bit values.
 */
namespace Mivoza.Pdf.NetStandard
{
   internal class SelectionSite
   {
      internal ushort categoryInstance;
      internal byte[] fontEnabled;
      internal ushort userDataCollection;
      internal ushort rootId;
      internal ushort parentUrl;
      internal ushort pathPosition;
      internal short previousUri;
      internal short optionsLength;
      internal short outputDisposed;
      internal short syncObjectToken;
      internal short childId;
      internal short variable;
      internal short parentQuery;
   }
}
