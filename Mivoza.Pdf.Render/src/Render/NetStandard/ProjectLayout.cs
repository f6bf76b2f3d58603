/*
 * Fills a shape from a DeviceEditor's crossing lists into antialiased coverage and writes it to a
 * surface one pixel row at a time. X positions count 1/17 pixel and scanlines 1/15 pixel, so a
 * pixel gathers at most 17 × 15 = 255 units, exactly a byte. For each sub-scanline,
 * UnregisterStream (even-odd) or ViewLine (nonzero) adds span ends to a per-pixel difference
 * array. On a row change, AddStore sums that array into coverage and UnregisterResource writes the
 * row.
 */
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.RenderingSurfaces;


namespace Mivoza.Pdf.Render.NetStandard {
	internal class ProjectLayout
	{
		private ProjectLayout() {
		}

		internal static void LoadMenu( DeviceEditor editor, PdfFillMode fillMode, BoundingBox bounds, PdfRenderingSurface surface, byte[] mask, bool opaque ) {
			ChangeTemplate( editor, fillMode, bounds, surface, mask, opaque );
		}

		internal static void ChangeTemplate( DeviceEditor editor, PdfFillMode fillMode, BoundingBox bounds, PdfRenderingSurface surface, byte[] mask, bool opaque )
		{
			int scanline, edgeIndex, row;

			byte[] buffer = new byte[65536];
			// Floor division that also rounds negatives down: X1 = −1 gives (−1 − 16) / 17 = −1,
			// where C# division would give 0.
			int firstCell = editor.parentGenerator.X1 < 0 ? ( editor.parentGenerator.X1 - 17 + 1 ) / 17 : editor.parentGenerator.X1 / 17;
			// The extra cell past the last touched pixel absorbs the endCell + 1 write that each
			// span makes.
			int lastCell = ( editor.parentGenerator.X2 < 0 ? ( editor.parentGenerator.X2 - 17 + 1 ) / 17 : editor.parentGenerator.X2 / 17 ) + 1;
			int origin = firstCell * 17;
			// cells[i] is pixel column firstCell + i, so offset is the index of bounds.X1 and
			// offset + width entries reach bounds.X2.
			int offset = bounds.X1 - firstCell;
			int width = bounds.X2 - bounds.X1;

			if ( editor.previousKeywords.Count == 0 )
				return;

			byte[] coverage = new byte[lastCell - firstCell + 1];
			int[] cells = new int[lastCell - firstCell + 1];

			edgeIndex = 0;
			scanline = editor.previousKeywords[0].parentGenerator;
			row = scanline < 0 ? ( scanline - 15 + 1 ) / 15 : scanline / 15;
			while ( editor.childKeywords.Count > 0 || edgeIndex < editor.previousKeywords.Count ) {
				int nextRow = scanline < 0 ? ( scanline - 15 + 1 ) / 15 : scanline / 15;
				// Flush only on entering a new pixel row that lies within bounds.Y1..Y2, then
				// clear so the next row sums from zero.
				if ( nextRow != row && row >= bounds.Y1 && row < bounds.Y2 ) {
					AddStore( coverage, cells, offset + width, opaque );
					UnregisterResource( surface, firstCell + offset, row, coverage, offset, width, mask, buffer );
					System.Array.Clear( cells, 0, offset + width );
				}

				row = nextRow;
				// edgeIndex is passed by reference and may advance here; both the loop test and
				// the jump below read it.
				editor.OpenEmulator( scanline, ref edgeIndex );

				if ( row >= bounds.Y1 && row < bounds.Y2 ) {
					if ( fillMode == PdfFillMode.Alternate )
						UnregisterStream( editor, cells, origin );
					else
						ViewLine( editor, cells, origin );
				}
				editor.DeleteSelection();
				// With crossings active, step one sub-scanline; with none, jump straight to the
				// next entry's scanline and skip the empty stretch.
				if ( editor.childKeywords.Count > 0 )
					scanline++;
				else if ( edgeIndex < editor.previousKeywords.Count )
					scanline = editor.previousKeywords[edgeIndex].parentGenerator;
			}

			// The last row never sees a row change inside the loop, so it is flushed here.
			if ( row >= bounds.Y1 && row < bounds.Y2 ) {
				AddStore( coverage, cells, offset + width, opaque );
				UnregisterResource( surface, firstCell + offset, row, coverage, offset, width, mask, buffer );
			}
		}

		internal static void ViewLine( DeviceEditor editor, int[] cells, int origin )
		{
			int winding = 0;
			int start = 0;

			for ( int index = 0; index < editor.childKeywords.Count; index++ ) {
				// A span opens where the winding leaves zero and closes where it returns to zero,
				// so same-direction overlaps fill as one.
				if ( winding == 0 ) {
					if ( winding + editor.childKeywords[index].timerLength != 0 )
						start = editor.childKeywords[index].idLength;
				}

				if ( winding != 0 ) {
					if ( winding + editor.childKeywords[index].timerLength == 0 ) {
						int startCell, startFraction, endCell, endFraction;
						int from = start;
						int to = editor.childKeywords[index].idLength;

						// Difference encoding: from 20 to 60 past origin gives cells[1..4] += 14,
						// 3, −8, −9, whose running sums 14, 17, 9, 0 are the units covered in each
						// pixel.
						if ( from != to ) {
							from -= origin;
							to -= origin;
							startCell = from / 17;
							startFraction = from % 17;
							endCell = to / 17;
							endFraction = to % 17;

							if ( startCell == endCell ) {
								cells[startCell] += endFraction - startFraction;
								cells[startCell + 1] += startFraction - endFraction;
							} else {
								cells[startCell] += 17 - startFraction;
								cells[startCell + 1] += startFraction;
								cells[endCell] += endFraction - 17;
								cells[endCell + 1] += -endFraction;
							}
						}
					}
				}

				winding += editor.childKeywords[index].timerLength;
			}
		}

		internal static void UnregisterStream( DeviceEditor editor, int[] cells, int origin )
		{
			bool inside = false;
			int start = 0;

			for ( int index = 0; index < editor.childKeywords.Count; index++ ) {
				// Crossings pair up in order, each odd one opening and the next closing a span,
				// whatever their direction.
				if ( !inside )
					start = editor.childKeywords[index].idLength;
				else {
					int startCell, startFraction, endCell, endFraction;
					int from = start;
					int to = editor.childKeywords[index].idLength;

					if ( from != to ) {
						from -= origin;
						to -= origin;
						startCell = from / 17;
						startFraction = from % 17;
						endCell = to / 17;
						endFraction = to % 17;

						if ( startCell == endCell ) {
							cells[startCell] += endFraction - startFraction;
							cells[startCell + 1] += startFraction - endFraction;
						} else {
							cells[startCell] += 17 - startFraction;
							cells[startCell + 1] += startFraction;
							cells[endCell] += endFraction - 17;
							cells[endCell + 1] += -endFraction;
						}
					}
				}

				inside = !inside;
			}
		}

		internal static void AddStore( byte[] coverage, int[] cells, int count, bool opaque )
		{
			int sum = 0;

			int cellIndex = 0;
			int index = 0;
			if ( opaque ) {
				// In opaque mode every pixel with any coverage in the cells is fully covered.
				while ( count-- > 0 ) {
					sum += cells[cellIndex++];
					coverage[index++] = sum != 0 ? (byte)255 : (byte)0;
				}
				return;
			}

			while ( count-- > 0 ) {
				sum += cells[cellIndex++];
				// One row's spans span at most 15 sub-scanlines, so each sum stays within 0..255
				// and the byte cast keeps its value.
				coverage[index++] = (byte)sum;
			}
		}

		internal static void UnregisterResource( PdfRenderingSurface surface, int x, int y, byte[] coverage, int offset, int width, byte[] mask, byte[] buffer )
		{
			// Only the unmasked write receives the scratch buffer; the masked write takes
			// surface.SearchServer instead.
			if ( mask != null )
				PartitionCollection.UnregisterStream( surface, x, y, coverage, offset, surface.SearchServer, width, mask );
			else
				PartitionCollection.ReplaceBookmark( surface, x, y, coverage, offset, 1, width, 255, buffer );
		}
	}
}
