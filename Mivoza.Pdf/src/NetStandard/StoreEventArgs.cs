/*
 * Holds three string constants, two of them internal, and an empty constructor; instances carry no
 * state.
 */
namespace Mivoza.Pdf.NetStandard
{
    internal class StoreEventArgs
    {
        const string categoryInstance = "9.5.0";

        internal const string fontEnabled = "9.5.0.1";

        internal const string userDataCollection = "9.5.0";

        public StoreEventArgs()
        {
        }
    }
}
