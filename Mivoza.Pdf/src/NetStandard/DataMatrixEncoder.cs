namespace Mivoza.Pdf.NetStandard {
    internal class DataMatrixEncoder {
        public DataMatrixEncoder() {
        }

        internal virtual byte[] RebuildControl(byte[] data) {
            return null;
        }
    }
}
