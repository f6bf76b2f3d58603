/*
 * Holds two doubles and a 32-element double array allocated by the constructor.
 */
namespace Mivoza.Pdf.Render.NetStandard {
	internal class LineHelper {
		internal double idLength;
		internal double parentGenerator;
		internal double[] previousKeywords;

		internal LineHelper() {
			previousKeywords = new double[32];
		}
	}
}
