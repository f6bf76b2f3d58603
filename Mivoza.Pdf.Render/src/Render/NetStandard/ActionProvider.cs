/*
 * Allocates two fixed tables at construction: parentGenerator as four rows of 32 doubles and
 * idLength as a 4-by-4 grid of newly created DriveInfo objects.
 */
namespace Mivoza.Pdf.Render.NetStandard {
	internal class ActionProvider {
		internal DriveInfo[][] idLength;
		internal double[][] parentGenerator;

		internal ActionProvider() {
			parentGenerator = new double[4][];
			for ( int i = 0; i < 4; i++ )
				parentGenerator[i] = new double[32];
			idLength = new DriveInfo[4][];
			for ( int row = 0; row < idLength.Length; row++ ) {
				idLength[row] = new DriveInfo[4];
				for ( int column = 0; column < idLength[row].Length; column++ )
					idLength[row][column] = new DriveInfo();
			}
		}
	}
}
