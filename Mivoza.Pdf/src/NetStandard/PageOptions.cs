namespace Mivoza.Pdf.NetStandard {
    internal class PageOptions {
        public PageOptions() {
        }

        internal virtual byte[] RebuildControl(byte[] data) {
            return null;
        }
    }
}
