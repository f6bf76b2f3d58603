namespace Mivoza.Pdf.NetStandard
{
    internal class LibraryVersion
    {
        /// <summary>
        /// Three version strings held as constants; the four-part one carries an extra build number
        /// over the three-part one.
        /// </summary>
        private const string _minor = "8.2.0";

        internal const string _table = "8.2.0.1";

        internal const string _picture = "8.2.0";

        public LibraryVersion()
        {
        }
    }
}
