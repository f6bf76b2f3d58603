/*
 * Reads the vertices of a mesh shading from its decoded PDF stream and turns packed bit fields
 * into transformed coordinates and RGB colors. Initialize must succeed first: it reads the bit
 * widths and Decode ranges from the stream dictionary and opens a BitStreamReader, which
 * ReadVertex and ReadVertices then consume in order. Each vertex is scaled into its Decode range,
 * sent through the shading's functions if there are any, converted to RGB between 0 and 1, and
 * byte-aligned.
 */
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.PdfFunctions;
using Mivoza.Pdf.Rendering.Core;

namespace Mivoza.Pdf.Render.NetStandard
{
	internal class MeshShadingReader
	{
		internal MeshShadingReader()
		{
		}

		internal bool NoMoreData
		{
			get
			{
				return this.reader.NoMoreData;
			}
		}

		internal bool Initialize(GraphicShading shading)
		{
			PdfCosStream pdfCosStream = shading.CosShading as PdfCosStream;
			if (pdfCosStream == null)
			{
				return false;
			}
			// A missing BitsPerCoordinate gives 0, which the check below rejects.
			this.bitsPerCoordinate = (int)pdfCosStream.GetKeyValueAsNumber(PdfNames.BitsPerCoordinate, 0.0);
			this.bitsPerComponent = (int)pdfCosStream.GetKeyValueAsNumber(PdfNames.BitsPerComponent, 10.0);
			this.bitsPerFlag = (int)pdfCosStream.GetKeyValueAsNumber(PdfNames.BitsPerFlag, 1.0);
			if (this.bitsPerCoordinate == 0 || this.bitsPerComponent == 0)
			{
				return false;
			}
			this.componentCount = shading.ColorSpace.ColorComponentCount;
			if (this.componentCount > 8)
			{
				return false;
			}
			// With functions, each vertex carries a single input value, so Decode expects only one
			// component range.
			if (shading.Functions.Length != 0)
			{
				this.componentCount = 1;
			}
			// In C#, shifting an int by 32 shifts by 0 and gives 1, so 32 bits is special-cased as
			// -1, which becomes 4294967295 when cast to uint. With 8 bits the maximum is 255.
			this.coordinateMaxValue = ((this.bitsPerCoordinate == 32) ? -1 : ((1 << this.bitsPerCoordinate) - 1));
			this.componentMaxValue = (1 << this.bitsPerComponent) - 1;
			PdfCosArray pdfCosArray = pdfCosStream[PdfNames.Decode] as PdfCosArray;
			// The Decode array holds x and y ranges, then one min/max pair per component, so 3
			// components need 10 entries.
			if (pdfCosArray == null || pdfCosArray.Length != 4 + this.componentCount * 2)
			{
				return false;
			}
			this.xMin = pdfCosArray.GetElementAsNumber(0);
			this.xMax = pdfCosArray.GetElementAsNumber(1);
			this.yMin = pdfCosArray.GetElementAsNumber(2);
			this.yMax = pdfCosArray.GetElementAsNumber(3);
			this.componentMin = new double[this.componentCount];
			this.componentMax = new double[this.componentCount];
			for (int i = 0; i < this.componentCount; i++)
			{
				this.componentMin[i] = pdfCosArray.GetElementAsNumber(i * 2 + 4);
				this.componentMax[i] = pdfCosArray.GetElementAsNumber(i * 2 + 5);
			}
			this.reader = new BitStreamReader(pdfCosStream.DecodedStream);
			this.reader.Init();
			this.colorSpace = shading.ColorSpace;
			this.functions = shading.Functions;
			return true;
		}

		private int ReadFlag()
		{
			// The mask keeps the flag in the range 0 to 3 whatever bitsPerFlag is.
			return this.reader.ReadBits(this.bitsPerFlag) & 3;
		}

		private void ReadCoordinates(ref double x, ref double y)
		{
			// The cast to uint makes a 32-bit raw value with the high bit set count as positive.
			// For example, with 8 bits, raw 128 and Decode 0..255, x is 128 * 255 / 255 = 128.
			x = this.xMin + (double)(uint)this.reader.ReadBits(this.bitsPerCoordinate) * (this.xMax - this.xMin) / (double)(uint)this.coordinateMaxValue;
			y = this.yMin + (double)(uint)this.reader.ReadBits(this.bitsPerCoordinate) * (this.yMax - this.yMin) / (double)(uint)this.coordinateMaxValue;
		}

		private void ReadColor(ref double red, ref double green, ref double blue)
		{
			// Unused slots stay zero; the buffer is sized for the most components Initialize
			// accepts.
			double[] array = new double[8];
			for (int i = 0; i < this.componentCount; i++)
			{
				array[i] = this.componentMin[i] + (double)this.reader.ReadBits(this.bitsPerComponent) * (this.componentMax[i] - this.componentMin[i]) / (double)this.componentMaxValue;
			}
			byte[] array2 = new byte[3];
			if (this.functions.Length != 0)
			{
				// A single function yields all components; otherwise each function yields one.
				if (this.functions.Length == 1)
				{
					array = this.functions[0].Calculate(array);
				}
				else
				{
					double[] array3 = new double[this.functions.Length];
					for (int j = 0; j < this.functions.Length; j++)
					{
						array3[j] = this.functions[j].Calculate(array)[0];
					}
					array = array3;
				}
			}
			// ConvertToRgb fills bytes from 0 to 255, which the lines below scale to 0..1.
			this.colorSpace.ConvertToRgb(array, 0, array2, 0);
			red = (double)array2[0] / 255.0;
			green = (double)array2[1] / 255.0;
			blue = (double)array2[2] / 255.0;
		}

		/// <summary>
		/// Returns the flag read ahead of the vertex, leaving its meaning to the caller.
		/// </summary>
		internal int ReadVertex(MeshVertex vertex, PdfMatrix matrix)
		{
			int result = this.ReadFlag();
			this.ReadCoordinates(ref vertex.x, ref vertex.y);
			matrix.TransformPoint(ref vertex.x, ref vertex.y);
			this.ReadColor(ref vertex.red, ref vertex.green, ref vertex.blue);
			// Each vertex starts on a byte boundary, so skipping this would misread every vertex
			// after it.
			this.reader.ByteAlign();
			return result;
		}

		/// <summary>
		/// Reads vertices that have no flag. Returns false once data runs out, and vertices already
		/// read stay filled.
		/// </summary>
		internal bool ReadVertices(MeshVertex[] vertices, int start, int count, PdfMatrix matrix)
		{
			for (int i = start; i < start + count; i++)
			{
				if (this.reader.NoMoreData)
				{
					return false;
				}
				this.ReadCoordinates(ref vertices[i].x, ref vertices[i].y);
				matrix.TransformPoint(ref vertices[i].x, ref vertices[i].y);
				this.ReadColor(ref vertices[i].red, ref vertices[i].green, ref vertices[i].blue);
				this.reader.ByteAlign();
			}
			return true;
		}

		private int bitsPerCoordinate;

		private int bitsPerComponent;

		private int bitsPerFlag;

		private int componentCount;

		private int coordinateMaxValue;

		private int componentMaxValue;

		private double xMin;

		private double xMax;

		private double yMin;

		private double yMax;

		private double[] componentMin;

		private double[] componentMax;

		private PdfColorSpace colorSpace;

		private PdfFunction[] functions;

		private BitStreamReader reader;
	}
}
