/*
 * Plain holder of four ints, four doubles and two 32-element double arrays allocated on creation,
 * with no behaviour of its own.
 */
namespace Mivoza.Pdf.Render.NetStandard {
	internal class PageScope {
		internal int idLength;
		internal int parentGenerator;
		internal int previousKeywords;
		internal int childKeywords;
		internal double addressCollection;
		internal double versionPosition;
		internal double windowHandle;
		internal double handlerLength;
		internal double[] timerLength = new double[32];
		internal double[] valuesDisposed = new double[32];

		internal PageScope() {
		}
	}
}
