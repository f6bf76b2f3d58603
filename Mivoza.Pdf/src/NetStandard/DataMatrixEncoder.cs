namespace Mivoza.Pdf.NetStandard {
    /// <summary>
    /// Base for the Data Matrix encoders. The default Encode returns null for any input.
    /// </summary>
    internal class DataMatrixEncoder {
        public DataMatrixEncoder() {
        }

        internal virtual byte[] Encode(byte[] data) {
            return null;
        }
    }
}
