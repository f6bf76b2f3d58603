/*
 * Turns a PDF shading dictionary into a flat vertex list that a renderer can fill as triangles,
 * plus the tables and flags needed to color them. SortConnection is the entry point: it reads the
 * shared keys, then picks a builder by shading type that appends records to Mesh through
 * AddVertex. The builders either sample a function over a 32-by-32 grid, store two axial or radial
 * end records, or decode a bit-packed vertex stream. When functions map one parameter to color,
 * BuildFunctionTable samples them into the 256-row Function table and sets UseFunction, which
 * shrinks every record to x, y and one value. The tensor-patch helpers halve a 16-point patch
 * repeatedly and emit each piece's corners as two triangles, and GetBounds walks Mesh with the
 * same record width to measure its transformed extent.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.PdfFunctions;
using Mivoza.Pdf.Render.NetStandard;

namespace Mivoza.Pdf.Rendering.Core
{
	[EditorBrowsable(EditorBrowsableState.Never)]
    public class GraphicShading
	{
		#region Private Variables

		/// <summary>
		/// Number of cells along each axis of the function-based grid and the length of each
		/// Function row; the grid loops divide by the literal 32.0, so both have to change
		/// together.
		/// </summary>
		internal const int Subdivisions = 32;

		private PdfCosDictionary m_cosShading = null;
		/// <summary>
		/// 0 after AddAxialData, 1 after AddRadialData, and 2 (the constructor default) otherwise;
		/// GetBounds treats 0 and 1 as having no measurable mesh.
		/// </summary>
		private int m_type;
		/// <summary>
		/// Starts as an inverted box (min above max) so an absent BBox key reads as no box;
		/// SortConnection replaces it with the dictionary's array when present.
		/// </summary>
		private double[] m_bbox;
		private PdfColorSpace m_colorSpace;
		private PdfMatrix m_matrix;
		private PdfMatrix m_ctm;
		private bool m_useBackground;
		/// <summary>
		/// Has 256 slots until a Background array replaces it; only meaningful while
		/// m_useBackground is true.
		/// </summary>
		private double[] m_background;
		/// <summary>
		/// When true, each Mesh record carries one parameter instead of full color components, and
		/// colors come from m_function.
		/// </summary>
		private bool m_useFunction;
		/// <summary>
		/// 256 sampled rows, each Subdivisions wide: the function outputs for one evenly spaced
		/// parameter value, followed by a 1 in the slot after the last component.
		/// </summary>
		private double[][] m_function;
		/// <summary>
		/// Whether color continues past the start [0] and end [1] of the parameter range.
		/// </summary>
		private bool[] m_extend;
		/// <summary>
		/// Flat list of vertex records: x, y, then either one parameter (UseFunction) or
		/// ColorComponentCount components. Three consecutive records form a triangle for the grid
		/// and mesh types, while axial and radial store two end records.
		/// </summary>
		private List<double> m_mesh;
		/// <summary>
		/// Functions read from the dictionary; CalculateColor evaluates them directly for
		/// function-based shadings.
		/// </summary>
		private PdfFunction[] m_functions;

		#endregion
		#region Constructor

		/// <summary>
		/// Sets defaults so a shading missing optional keys is still usable: no background, no
		/// function table in use, both extend flags off, type 2 and an empty mesh. Every Function
		/// row is allocated up front because the table builders write into existing rows.
		/// </summary>
		internal GraphicShading(PdfCosDictionary cosShading)
		{
			m_cosShading = cosShading;
			m_bbox = new double[4] { 1, 1, -1, -1 };
			m_useBackground = false;
			m_background = new double[256];
			m_useFunction = false;
			m_function = new double[256][];
		    for (int i = 0; i < m_function.Length; i++)
		    {
		        m_function[i] = new double[Subdivisions];
		    }
		    m_extend = new bool[2];
			m_type = 2;
			m_mesh = new List<double>();
		}

		#endregion

		#region Public Properties

		[EditorBrowsable(EditorBrowsableState.Never)]
        public PdfCosDictionary CosShading
		{
			get
			{
				return m_cosShading;
			}
			set
			{
				m_cosShading = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
        public int Type
		{
			get
			{
				return m_type;
			}
			set
			{
				m_type = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
        public double[] Bbox
		{
			get
			{
				return m_bbox;
			}
			set
			{
				m_bbox = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
        public PdfColorSpace ColorSpace
		{
			get
			{
				return m_colorSpace;
			}
			set
			{
				m_colorSpace = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
        public PdfMatrix Matrix
		{
			get
			{
				return m_matrix;
			}
			set
			{
				m_matrix = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
        public PdfMatrix CTM
		{
			get
			{
				return m_ctm;
			}
			set
			{
				m_ctm = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
        public bool UseBackground
		{
			get
			{
				return m_useBackground;
			}
			set
			{
				m_useBackground = value;
			}
		}

		public double[] Background
		{
			get
			{
				return m_background;
			}
			set
			{
				m_background = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
        public bool UseFunction
		{
			get
			{
				return m_useFunction;
			}
			set
			{
				m_useFunction = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
        public double[][] Function
		{
			get
			{
				return m_function;
			}
			set
			{
				m_function = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
        public bool[] Extend
		{
			get
			{
				return m_extend;
			}
			set
			{
				m_extend = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
        public List<double> Mesh
		{
			get
			{
				return m_mesh;
			}
			set
			{
				m_mesh = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
        public PdfFunction[] Functions
		{
			get
			{
				return m_functions;
			}
			set
			{
				m_functions = value;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns the axis-aligned box of every Mesh vertex after mapping it through the given
		/// matrix combined with Matrix. Axial and radial shadings (Type 0 and 1) get the inverted
		/// box (1,1)-(-1,-1) because their records are end points rather than area, and an empty
		/// mesh gives a zero box.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
        public BoundingBox GetBounds(PdfMatrix matrix)
		{
		    int l = 0;
		    PdfPoint point = new PdfPoint();
		    // Multiply is applied to a new matrix built from the argument, not to the argument
		    // object itself.
		    matrix = new PdfMatrix(matrix);
		    matrix.Multiply(m_matrix, false);
		    // Record width in doubles, matching AddVertex: 3 with a function table (x, y,
		    // parameter), otherwise 2 plus the component count, e.g. 5 for RGB.
		    int streamSize = m_useFunction ? 3 : 2 + m_colorSpace.ColorComponentCount;
		    // Count of whole vertex records; e.g. 15 doubles at width 5 give records at offsets 0,
		    // 5 and 10, and a trailing partial record is ignored.
		    int numTriangles = m_mesh.Count/streamSize;
		    if (m_type == 0 || m_type == 1)
		    {
		        return new BoundingBox(1, 1, -1, -1);
		    }
		    if (numTriangles == 0)
		    {
		        return new BoundingBox(0, 0, 0, 0);
		    }
		    // The first vertex seeds both min and max so the loop only has to widen the box.
		    point.X = m_mesh[0];
		    point.Y = m_mesh[1];
		    l += streamSize;
		    point = matrix.TransformPoint(point);
		    double x1 = point.X;
		    double x2 = x1;
		    double y1 = point.Y;
		    double y2 = y1;
		    // Starts at 1 because record 0 already seeded the extremes; l advances by one record
		    // width each pass.
		    for (int i = 1; i < numTriangles; i++)
		    {
		        point.X = m_mesh[l];
		        point.Y = m_mesh[l + 1];
		        point = matrix.TransformPoint(point);
		        l += streamSize;
		        if (point.X < x1)
		        {
		            x1 = point.X;
		        }
		        if (point.Y < y1)
		        {
		            y1 = point.Y;
		        }
		        if (point.X > x2)
		        {
		            x2 = point.X;
		        }
		        if (point.Y > y2)
		        {
		            y2 = point.Y;
		        }
		    }
		    return new BoundingBox(x1, y1, x2, y2);
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Builds a GraphicShading from a shading dictionary, or returns null when ColorSpace is
		/// missing or a Function array's length differs from the color space's component count.
		/// Shared keys are read first so the type-specific builders can rely on ColorSpace and
		/// Functions.
		/// </summary>
		internal static GraphicShading SortConnection(PdfCosDictionary cosShading)
		{
			List<PdfFunction> lstFunctions = new List<PdfFunction>();

			GraphicShading retVal = new GraphicShading(cosShading);

			// -1 when ShadingType is absent, which matches no branch below, so the result then has
			// an empty mesh.
			int shadingTypeCos = (int)cosShading.GetKeyValueAsNumber(PdfNames.ShadingType, -1);

			if ((object)cosShading[PdfNames.ColorSpace] == null)
			{
				return null;
			}

			retVal.ColorSpace = PdfColorSpace.CreateFromCosColorSpace(cosShading[PdfNames.ColorSpace]);

			// When present, Background replaces the 256-slot default array and turns UseBackground
			// on.
			PdfCosArray cosArr = cosShading[PdfNames.Background] as PdfCosArray;

			if (cosArr != null)
			{
				retVal.UseBackground = true;
				retVal.Background = CosArrayReader.ToDoubleArray(cosArr);
			}

			cosArr = cosShading[PdfNames.BBox] as PdfCosArray;

			if (cosArr != null)
			{
				retVal.Bbox = CosArrayReader.ToDoubleArray(cosArr);
			}

			// A single function dictionary yields one function producing all components; an array
			// must hold one function per component, each contributing its first output.
			PdfCosDictionary cosDict = cosShading[PdfNames.Function] as PdfCosDictionary;

			if (cosDict != null)
			{
				PdfFunction func = PdfFunction.CreateFromCosFunction(cosDict);
				lstFunctions.Add(func);
			}
			else
			{
				PdfCosArray cosArray = cosShading[PdfNames.Function] as PdfCosArray;

				if (cosArray != null)
				{
					if (cosArray.Length != retVal.ColorSpace.ColorComponentCount)
					{
						return null;
					}

					for (int i = 0; i < cosArray.Length; i++)
					{
						PdfFunction func = PdfFunction.CreateFromCosFunction(cosArray[i] as PdfCosDictionary);
						lstFunctions.Add(func);

					}
				}
			}

			// Set on every path that reaches here, possibly to an empty array.
			retVal.Functions = lstFunctions.ToArray();

			bool start = false;
			bool end = false;

			// Extend is honoured only as a two-element array; any other shape leaves both flags
			// false.
			PdfCosArray extendArr = cosShading[PdfNames.Extend] as PdfCosArray;

			if (extendArr != null)
			{
				if (extendArr.Length == 2)
				{
					start = extendArr.GetElementAsBool(0);
					end = extendArr.GetElementAsBool(1);
				}
			}

			retVal.Extend[0] = start;
			retVal.Extend[1] = end;

			Stream stm = null;

			// Types 4 through 7 carry bit-packed vertex data, so the decoded stream is fetched for
			// them.
			if (shadingTypeCos >= 4 && shadingTypeCos <= 7)
			{
				stm = (cosShading as PdfCosStream).DecodedStream;
			}

			// Dispatch by type: 1 samples a function grid, 2 and 3 store two end records, 4 and 5
			// decode triangle meshes; any other value leaves Mesh empty.
			if (shadingTypeCos == 1)
			{
				AddFunctionBasedData(cosShading, retVal);
			}

			else if (shadingTypeCos == 2)
			{
				AddAxialData(cosShading, retVal, lstFunctions);
			}

			else if (shadingTypeCos == 3)
			{
				AddRadialData(cosShading, retVal, lstFunctions);
			}

			else if (shadingTypeCos == 4)
			{
				AddFreeFormGouraudData(cosShading, retVal, lstFunctions, stm);
			}

			else if (shadingTypeCos == 5)
			{
				AddLatticeFormGouraudData(cosShading, retVal, lstFunctions, stm);
			}

			return retVal;
		}

		/// <summary>
		/// Approximates a function-based shading with a 32-by-32 grid over its Domain, evaluating
		/// the color at each cell corner in domain space and only then mapping the corner through
		/// the shading's Matrix. Each cell becomes two triangles, six records. Records carry full
		/// color components because UseFunction stays false on this path.
		/// </summary>
		private static void AddFunctionBasedData(PdfCosDictionary cosShading, GraphicShading shading)
		{
			// Reused for every cell: AddVertex has already copied coordinates and colors into Mesh
			// before the next cell overwrites them.
			ShadingVertex[] arr = new ShadingVertex[]{ new ShadingVertex(), new ShadingVertex(), new ShadingVertex(), new ShadingVertex()};

			double xMin = 0;
			double yMin = 0;
			double xMax = 1;
			double yMax = 1;

			// Domain is taken only as four numbers in the order xMin, xMax, yMin, yMax; otherwise
			// the unit square is used.
			PdfCosArray cosArr = cosShading[PdfNames.Domain] as PdfCosArray;

			if (cosArr != null)
			{
				if (cosArr.Length == 4)
				{
					double[] dbl = CosArrayReader.ToDoubleArray(cosArr);
					xMin = dbl[0];
					xMax = dbl[1];
					yMin = dbl[2];
					yMax = dbl[3];
				}
			}

			PdfMatrix mat = new PdfMatrix();

			PdfCosArray cosMat = cosShading[PdfNames.Matrix] as PdfCosArray;

			if (cosMat != null)
			{
				if (cosMat.Length == 6)
				{
					double[] mtrx = CosArrayReader.ToDoubleArray(cosMat);
					mat = new PdfMatrix(mtrx[0], mtrx[1], mtrx[2], mtrx[3], mtrx[4], mtrx[5]);
				}
			}

			PdfPoint dummyPt = new PdfPoint();
			double[] xyParameters = new double[2];

			for (int y = 0; y < Subdivisions; y++)
			{
				// Row y spans a 1/32 slice of the y range; e.g. with Domain [0 1 0 2], row 3
				// covers y from 0.1875 to 0.25.
				double minY = yMin + (yMax - yMin) * y / 32.0;
				double maxY = yMin + (yMax - yMin) * (y + 1) / 32.0;

				for (int x = 0; x < Subdivisions; x++)
				{
					double minX = xMin + (xMax - xMin) * x / 32.0;
					double maxX = xMin + (xMax - xMin) * (x + 1) / 32.0;
					arr[0].x = minX;
					arr[0].y = minY;
					arr[1].x = maxX;
					arr[1].y = minY;
					arr[2].x = maxX;
					arr[2].y = maxY;
					arr[3].x = minX;
					arr[3].y = maxY;

					for (int i = 0; i < 4; i++)
					{
						xyParameters[0] = arr[i].x;
						xyParameters[1] = arr[i].y;

						// Color comes from the untransformed domain coordinates, before the matrix
						// moves the corner into shading space.
						arr[i].colors = shading.CalculateColor(xyParameters);
						dummyPt.X = arr[i].x;
						dummyPt.Y = arr[i].y;
						dummyPt = mat.TransformPoint(dummyPt.X, dummyPt.Y);
						arr[i].x = dummyPt.X;
						arr[i].y = dummyPt.Y;
					}

					// Corners go in cyclic order, so the cell is split along its (maxX,
					// minY)-(minX, maxY) diagonal.
					AddTrianglesforShadingType1(shading, arr[0], arr[1], arr[2], arr[3]);
				}
			}
		}

		/// <summary>
		/// Stores an axial shading as two records, the start and end of the Coords line, each with
		/// parameter 0, after sampling the functions over Domain into the Function table. Coords
		/// defaults to (0,0)-(1,1) and Domain to [0,1] when missing or of the wrong length. The
		/// Extend flags set by SortConnection are written again from the same key.
		/// </summary>
		internal static void AddAxialData(PdfCosDictionary cosShading, GraphicShading shading, List<PdfFunction> lstFunctions)
		{
			double startX = 0;
			double startY = 0;
			double endX = 1;
			double endY = 1;

			PdfCosArray cosArr = cosShading[PdfNames.Coords] as PdfCosArray;

			if (cosArr != null)
			{
				if (cosArr.Length == 4)
				{
					double[] dbl = CosArrayReader.ToDoubleArray(cosArr);
					startX = dbl[0];
					startY = dbl[1];
					endX = dbl[2];
					endY = dbl[3];
				}
			}


			double xMin = 0;
			double xMax = 1;


			cosArr = cosShading[PdfNames.Domain] as PdfCosArray;

			if (cosArr != null)
			{
				if (cosArr.Length == 2)
				{
					double[] dbl = CosArrayReader.ToDoubleArray(cosArr);
					xMin = dbl[0];
					xMax = dbl[1];
				}
			}

			bool start = false;
			bool end = false;
			cosArr = cosShading[PdfNames.Extend] as PdfCosArray;

			if (cosArr != null)
			{
				if (cosArr.Length == 2)
				{
					start = cosArr.GetElementAsBool(0);
					end = cosArr.GetElementAsBool(1);
				}
			}

			// Must run before the records are added: it sets UseFunction, which makes AddVertex
			// write three doubles per record.
			BuildFunctionTable(shading, lstFunctions, xMin, xMax);
			shading.Type = 0;

			shading.Extend[0] = start;
			shading.Extend[1] = end;


			ShadingVertex vt1 = new ShadingVertex();
			vt1.x = startX;
			vt1.y = startY;
			// The third slot is a placeholder 0 here; AddRadialData uses the same slot for a
			// radius.
			vt1.colors[0] = 0;
			AddVertex(shading, vt1);

			ShadingVertex vt2 = new ShadingVertex();
			vt2.x = endX;
			vt2.y = endY;
			vt2.colors[0] = 0;
			AddVertex(shading, vt2);
		}

		/// <summary>
		/// Same layout as the axial case, but Coords holds x, y and radius for each of two circles,
		/// and the radius travels in the record's third slot, so Mesh reads x0, y0, r0, x1, y1, r1.
		/// Both radii default to 1.
		/// </summary>
		internal static void AddRadialData(PdfCosDictionary cosShading, GraphicShading shading, List<PdfFunction> lstFunctions)
		{
			double startX = 0;
			double startY = 0;
			double endX = 1;
			double endY = 1;
			double radiusStart = 1;
			double radiusEnd = 1;

			PdfCosArray cosArr = cosShading[PdfNames.Coords] as PdfCosArray;

			if (cosArr != null)
			{
				if (cosArr.Length == 6)
				{
					double[] dbl = CosArrayReader.ToDoubleArray(cosArr);
					startX = dbl[0];
					startY = dbl[1];
					radiusStart = dbl[2];
					endX = dbl[3];
					endY = dbl[4];
					radiusEnd = dbl[5];
				}
			}


			double xMin = 0;
			double xMax = 1;


			cosArr = cosShading[PdfNames.Domain] as PdfCosArray;

			if (cosArr != null)
			{
				if (cosArr.Length == 2)
				{
					double[] dbl = CosArrayReader.ToDoubleArray(cosArr);
					xMin = dbl[0];
					xMax = dbl[1];
				}
			}

			bool start = false;
			bool end = false;
			cosArr = cosShading[PdfNames.Extend] as PdfCosArray;

			if (cosArr != null)
			{
				if (cosArr.Length == 2)
				{
					start = cosArr.GetElementAsBool(0);
					end = cosArr.GetElementAsBool(1);
				}
			}

			BuildFunctionTable(shading, lstFunctions, xMin, xMax);
			shading.Type = 1;

			shading.Extend[0] = start;
			shading.Extend[1] = end;


			ShadingVertex vt1 = new ShadingVertex();
			vt1.x = startX;
			vt1.y = startY;
			vt1.colors[0] = radiusStart;
			AddVertex(shading, vt1);

			ShadingVertex vt2 = new ShadingVertex();
			vt2.x = endX;
			vt2.y = endY;
			vt2.colors[0] = radiusEnd;
			AddVertex(shading, vt2);
		}

		/// <summary>
		/// Decodes a free-form triangle stream: each vertex is a flag followed by scaled
		/// coordinates and either one parameter or every color component. The flag decides whether
		/// the vertex starts a fresh triangle or extends the previous one across a shared edge. The
		/// loop runs until the reader reports no more data.
		/// </summary>
		internal static void AddFreeFormGouraudData(PdfCosDictionary cosShading, GraphicShading shading, List<PdfFunction> lstFunctions, Stream stm)
		{
			int nColors = 0;
			MeshShadingSettings dec = ReadMeshSettings(cosShading);

			// With functions, each vertex carries a single parameter whose range is the first
			// Decode color pair, and that same range is used to sample the Function table.
			if (lstFunctions.Count > 0)
			{
				nColors = 1;
				BuildFunctionTable(shading, lstFunctions, dec.colorMin[0], dec.colorMax[0]);
			}
			else
			{
				nColors = shading.ColorSpace.ColorComponentCount;
			}

			ShadingVertex[] vertexBuffer = new ShadingVertex[] { new ShadingVertex(), new ShadingVertex(), new ShadingVertex() };

			ShadingVertex currVertex;

			BitStreamReader reader = new BitStreamReader(stm);
			reader.Init();
			while (!reader.NoMoreData)
			{
				// Flag values other than 0, 1 and 2 still consume the vertex but emit nothing.
				int flag = reader.ReadBits(dec.bitsPerFlag);

				currVertex = new ShadingVertex();

				currVertex.x = ReadValueScaled(reader, dec.bitsPerCoordinate, dec.xMin, dec.xMax);
				currVertex.y = ReadValueScaled(reader, dec.bitsPerCoordinate, dec.yMin, dec.yMax);

				for (int nComp = 0; nComp < nColors; nComp++)
				{
					currVertex.colors[nComp] = ReadValueScaled(reader, dec.bitsPerComponent, dec.colorMin[nComp], dec.colorMax[nComp]);
				}

				// Flag 0 starts a new triangle: this vertex plus the next two, whose own flags are
				// read and discarded.
				if (flag == 0)
				{
					vertexBuffer[0] = currVertex;

					reader.ReadBits(dec.bitsPerFlag);

					vertexBuffer[1].x = ReadValueScaled(reader, dec.bitsPerCoordinate, dec.xMin, dec.xMax);
					vertexBuffer[1].y = ReadValueScaled(reader, dec.bitsPerCoordinate, dec.yMin, dec.yMax);

					for (int nComp = 0; nComp < nColors; nComp++)
					{
						vertexBuffer[1].colors[nComp] = ReadValueScaled(reader, dec.bitsPerComponent, dec.colorMin[nComp], dec.colorMax[nComp]);
					}

					reader.ReadBits(dec.bitsPerFlag);

					vertexBuffer[2].x = ReadValueScaled(reader, dec.bitsPerCoordinate, dec.xMin, dec.xMax);
					vertexBuffer[2].y = ReadValueScaled(reader, dec.bitsPerCoordinate, dec.yMin, dec.yMax);

					for (int nComp = 0; nComp < nColors; nComp++)
					{
						vertexBuffer[2].colors[nComp] = ReadValueScaled(reader, dec.bitsPerComponent, dec.colorMin[nComp], dec.colorMax[nComp]);
					}

					AddTrianglesforShadingType4(shading, vertexBuffer[0], vertexBuffer[1], vertexBuffer[2]);
				}
				else if (flag == 1)
				{
					// Flag 1 reuses the last two vertices (b, c) with the new one, forming a
					// strip; after triangle A B C the next is B C D.
					vertexBuffer[0] = vertexBuffer[1];
					vertexBuffer[1] = vertexBuffer[2];

					vertexBuffer[2] = currVertex;

					AddTrianglesforShadingType4(shading, vertexBuffer[0], vertexBuffer[1], vertexBuffer[2]);
				}
				else if (flag == 2)
				{
					// Flag 2 keeps the first and last vertices (a, c), forming a fan; after A B C
					// it becomes A C D.
					vertexBuffer[1] = vertexBuffer[2];

					vertexBuffer[2] = currVertex;

					AddTrianglesforShadingType4(shading, vertexBuffer[0], vertexBuffer[1], vertexBuffer[2]);
				}
			}
		}

		/// <summary>
		/// Decodes a lattice stream where vertices come in rows of VerticesPerRow with no flags.
		/// From the second row on, each pair of adjacent columns between the previous and current
		/// row forms a quad that is emitted as two triangles.
		/// </summary>
		internal static void AddLatticeFormGouraudData(PdfCosDictionary cosShading, GraphicShading shading, List<PdfFunction> lstFunctions, Stream stm)
		{
			int nColors = 0;
			MeshShadingSettings dec = ReadMeshSettings(cosShading);

			if (lstFunctions.Count > 0)
			{
				nColors = 1;
				BuildFunctionTable(shading, lstFunctions, dec.colorMin[0], dec.colorMax[0]);
			}
			else
			{
				nColors = shading.ColorSpace.ColorComponentCount;
			}

			// Size of one vertex in bits; e.g. 8-bit coordinates and three 8-bit components give
			// 40 bits, so a row of 3 needs 120 bits, 15 bytes.
			long bitsPerVertex = 2L * dec.bitsPerCoordinate + (long)nColors * dec.bitsPerComponent;
			// When the stream can report its length and cannot hold even one full row, nothing is
			// decoded; long arithmetic keeps the product from overflowing int.
			if (stm != null && stm.CanSeek && (long)dec.verticesPerRow * bitsPerVertex > (stm.Length - stm.Position) * 8L)
			{
				return;
			}

			// Two row buffers are swapped after each row instead of being reallocated; the quads
			// have already been copied into Mesh before a buffer is overwritten.
			ShadingVertex[] verticesPerRow = new ShadingVertex[dec.verticesPerRow];
			ShadingVertex[] priorVertices = new ShadingVertex[dec.verticesPerRow];

			for (int i = 0; i < dec.verticesPerRow; i++)
			{
				verticesPerRow[i] = new ShadingVertex();
				priorVertices[i] = new ShadingVertex();
			}

			bool isFirstScanLine = true;

			BitStreamReader reader = new BitStreamReader(stm);
			reader.Init();
			while (!reader.NoMoreData)
			{
				for (int i = 0; i < dec.verticesPerRow; i++)
				{
					verticesPerRow[i].x = ReadValueScaled(reader, dec.bitsPerCoordinate, dec.xMin, dec.xMax);
					verticesPerRow[i].y = ReadValueScaled(reader, dec.bitsPerCoordinate, dec.yMin, dec.yMax);

					for (int nComp = 0; nComp < nColors; nComp++)
					{
						verticesPerRow[i].colors[nComp] = ReadValueScaled(reader, dec.bitsPerComponent, dec.colorMin[nComp], dec.colorMax[nComp]);
					}
				}

				if (!isFirstScanLine)
				{
					for (int nColumn = 0; nColumn < dec.verticesPerRow - 1; nColumn++)
					{
						// Corners in cyclic order: prior row left then right, then current row
						// right then left.
						AddTrianglesforShadingType1(shading, priorVertices[nColumn], priorVertices[nColumn + 1], verticesPerRow[nColumn + 1], verticesPerRow[nColumn]);
					}
				}

				ShadingVertex[] temp = priorVertices;
				priorVertices = verticesPerRow;
				verticesPerRow = temp;

				isFirstScanLine = false;
			}
		}

		/// <summary>
		/// Splits a quad given in cyclic order into triangles (vt1, vt2, vt4) and (vt2, vt4, vt3),
		/// which share the vt2-vt4 diagonal.
		/// </summary>
		private static void AddTrianglesforShadingType1(GraphicShading shading, ShadingVertex vt1, ShadingVertex vt2, ShadingVertex vt3, ShadingVertex vt4)
		{
			AddTrianglesforShadingType4(shading, vt1, vt2, vt4);
			AddTrianglesforShadingType4(shading, vt2, vt4, vt3);
		}

		/// <summary>
		/// Appends one triangle as three consecutive records.
		/// </summary>
		private static void AddTrianglesforShadingType4(GraphicShading shading, ShadingVertex vt1, ShadingVertex vt2, ShadingVertex vt3)
		{
			AddVertex(shading, vt1);
			AddVertex(shading, vt2);
			AddVertex(shading, vt3);
		}

		/// <summary>
		/// The record width chosen here must match the width GetBounds uses to step through Mesh.
		/// Both depend on UseFunction and ColorComponentCount, so UseFunction has to be settled
		/// before any vertex is added.
		/// </summary>
		private static void AddVertex(GraphicShading shading, ShadingVertex vt)
		{
			int nColour = 0;

			if (shading.UseFunction)
			{
				nColour = 1;
			}
			else
			{
				nColour = shading.ColorSpace.ColorComponentCount;
			}

			shading.Mesh.Add(vt.x);
			shading.Mesh.Add(vt.y);

			for (int i = 0; i < nColour; i++)
			{
				shading.Mesh.Add(vt.colors[i]);
			}
		}

		/// <summary>
		/// Sets UseFunction and fills the 256-row table over [xMin, xMax]; any count other than
		/// one, including zero, goes the per-component route.
		/// </summary>
		internal static void BuildFunctionTable(GraphicShading shading, List<PdfFunction> lstFunctions, double xMin, double xMax)
		{
			shading.UseFunction = true;

			if (lstFunctions.Count == 1)
			{
				BuildSingleFunctionTable(shading, lstFunctions[0], xMin, xMax);
			}
			else
			{
				BuildMultipleFunctionTable(shading, lstFunctions, xMin, xMax);
			}
		}

		internal static void BuildSingleFunctionTable(GraphicShading shading, PdfFunction func, double xMin, double xMax)
		{
			int i;
			double[] temp = new double[1];

			for (i = 0; i < 256; i++)
			{
				// Evenly spaced samples with both ends included; e.g. over [0, 1], row 51 samples
				// 0.2 and row 255 samples 1.
				temp[0] = xMin + (i / 255.0) * (xMax - xMin);
				double[] colour = func.Calculate(temp);
				// Rows hold Subdivisions (32) values, so the function's outputs plus the trailing
				// 1 at index ColorComponentCount have to fit within 32 slots.
				Array.Copy(colour, 0, shading.Function[i], 0, colour.Length);
				shading.Function[i][shading.ColorSpace.ColorComponentCount] = 1;
			}
		}

		internal static void BuildMultipleFunctionTable(GraphicShading shading, List<PdfFunction> lstFunctions, double xMin, double xMax)
		{
			int j;
			int i;
			double[] temp = new double[1];

			for (i = 0; i < 256; i++)
			{
				temp[0] = xMin + (i / 255.0) * (xMax - xMin);

				for (j = 0; j < lstFunctions.Count; j++)
				{
					double[] colour = lstFunctions[j].Calculate(temp);
					// Function j supplies component j from its first output; after the loop j
					// equals the function count, so the trailing 1 lands just past the last
					// component.
					shading.Function[i][j] = colour[0];
				}

				shading.Function[i][j] = 1;
			}
		}

		/// <summary>
		/// Reads the stream layout keys of a mesh shading and forces each width into a supported
		/// value, so decoding always has a usable bit width. Decode, when it has at least six
		/// numbers, sets the x and y ranges and one min/max pair for each remaining pair; otherwise
		/// all ranges stay at [0, 1].
		/// </summary>
		internal static MeshShadingSettings ReadMeshSettings(PdfCosDictionary cosShading)
		{

			int i;
			int nComps;

			MeshShadingSettings dec = new MeshShadingSettings();

			dec.xMin = dec.yMin = 0;
			dec.xMax = dec.yMax = 1;

			for (i = 0; i < dec.colorMin.Length; i++)
			{
				dec.colorMin[i] = 0;
				dec.colorMax[i] = 1;
			}

			dec.verticesPerRow = (int)cosShading.GetKeyValueAsNumber(PdfNames.VerticesPerRow, 0);
			dec.bitsPerFlag = (int)cosShading.GetKeyValueAsNumber(PdfNames.BitsPerFlag, 0);
			dec.bitsPerCoordinate = (int)cosShading.GetKeyValueAsNumber(PdfNames.BitsPerCoordinate, 0);
			dec.bitsPerComponent = (int)cosShading.GetKeyValueAsNumber(PdfNames.BitsPerComponent, 0);

			PdfCosArray cosArr = cosShading[PdfNames.Decode] as PdfCosArray;

			if (cosArr != null)
			{
				if (cosArr.Length >= 6)
				{
					double[] dbl = CosArrayReader.ToDoubleArray(cosArr);
					// Counts the pairs after the four coordinate numbers; e.g. 10 numbers give 3
					// color ranges, 6 give 1 (the function parameter), and an odd trailing number
					// is ignored.
					nComps = (dbl.Length - 4) / 2;

					dec.xMin = dbl[0];
					dec.xMax = dbl[1];
					dec.yMin = dbl[2];
					dec.yMax = dbl[3];

					for (i = 0; i < nComps; i++)
					{
						dec.colorMin[i] = dbl[4 + i * 2];
						dec.colorMax[i] = dbl[5 + i * 2];
					}
				}
			}

			// At least two vertices per row, so a lattice row forms at least one quad column.
			if (dec.verticesPerRow < 2)
			{
				dec.verticesPerRow = 2;
			}

			// Unsupported widths fall back to 8; component widths stop at 16, while coordinates
			// may also use 24 or 32.
			if (dec.bitsPerFlag != 2 && dec.bitsPerFlag != 4 && dec.bitsPerFlag != 8)
			{
				dec.bitsPerFlag = 8;
			}

			if (dec.bitsPerCoordinate != 1 && dec.bitsPerCoordinate != 2 && dec.bitsPerCoordinate != 4 && dec.bitsPerCoordinate != 8 && dec.bitsPerCoordinate != 12 && dec.bitsPerCoordinate != 16 && dec.bitsPerCoordinate != 24 && dec.bitsPerCoordinate != 32)
			{
				dec.bitsPerCoordinate = 8;
			}

			if (dec.bitsPerComponent != 1 && dec.bitsPerComponent != 2 && dec.bitsPerComponent != 4 && dec.bitsPerComponent != 8 && dec.bitsPerComponent != 12 && dec.bitsPerComponent != 16)
			{
				dec.bitsPerComponent = 8;
			}

			return dec;
		}

		/// <summary>
		/// Maps an n-bit raw value linearly onto [min, max] as min + raw*(max-min)/(2^n-1). E.g.
		/// with 8 bits, raw 255 gives max, raw 0 gives min, and raw 51 over [0, 1] gives 0.2. The
		/// uint cast reads a 32-bit raw value returned as a negative int as its unsigned value.
		/// </summary>
		internal static double ReadValueScaled(BitStreamReader reader, int bitsPerValue, double min, double max)
		{
			double maxValue = 1 / (Math.Pow(2, bitsPerValue) - 1);
			return min + ((uint)reader.ReadBits(bitsPerValue) * (max - min) * maxValue);
		}

		/// <summary>
		/// Builds a 4-by-4 tensor patch from stream points. With nParts 6 it takes 12 boundary
		/// points in order around the border: along row 0, down column 3, back along row 3 and up
		/// column 0. It then derives the four inner points. With 7 it takes 16, the last four
		/// filling [1][1], [1][2], [2][2], [2][1]. Any other value returns the patch as
		/// constructed.
		/// </summary>
		internal static TensorPatch DeployClient(int nParts, PatchPoint[] ptData)
		{
			TensorPatch dep = new TensorPatch();

			if (nParts == 6)
			{
				dep.points[0][0] = ptData[0];
				dep.points[0][1] = ptData[1];
				dep.points[0][2] = ptData[2];
				dep.points[0][3] = ptData[3];
				dep.points[1][3] = ptData[4];
				dep.points[2][3] = ptData[5];
				dep.points[3][3] = ptData[6];
				dep.points[3][2] = ptData[7];
				dep.points[3][1] = ptData[8];
				dep.points[3][0] = ptData[9];
				dep.points[2][0] = ptData[10];
				dep.points[1][0] = ptData[11];

				dep.points[1][1] = ComputeInnerControlPoint(dep.points[0][0], dep.points[0][1], dep.points[1][0], dep.points[0][3], dep.points[3][0], dep.points[3][1], dep.points[1][3], dep.points[3][3]);
				dep.points[1][2] = ComputeInnerControlPoint(dep.points[0][3], dep.points[0][2], dep.points[1][3], dep.points[0][0], dep.points[3][3], dep.points[3][2], dep.points[1][0], dep.points[3][0]);
				dep.points[2][1] = ComputeInnerControlPoint(dep.points[3][0], dep.points[3][1], dep.points[2][0], dep.points[3][3], dep.points[0][0], dep.points[0][1], dep.points[2][3], dep.points[0][3]);
				dep.points[2][2] = ComputeInnerControlPoint(dep.points[3][3], dep.points[3][2], dep.points[2][3], dep.points[3][0], dep.points[0][3], dep.points[0][2], dep.points[2][0], dep.points[0][0]);
			}
			else if (nParts == 7)
			{
				dep.points[0][0] = ptData[0];
				dep.points[0][1] = ptData[1];
				dep.points[0][2] = ptData[2];
				dep.points[0][3] = ptData[3];
				dep.points[1][3] = ptData[4];
				dep.points[2][3] = ptData[5];
				dep.points[3][3] = ptData[6];
				dep.points[3][2] = ptData[7];
				dep.points[3][1] = ptData[8];
				dep.points[3][0] = ptData[9];
				dep.points[2][0] = ptData[10];
				dep.points[1][0] = ptData[11];

				dep.points[1][1] = ptData[12];
				dep.points[1][2] = ptData[13];
				dep.points[2][2] = ptData[14];
				dep.points[2][1] = ptData[15];
			}

			return dep;
		}

		/// <summary>
		/// Computes (-4*p1 + 6*(p2+p3) - 2*(p4+p5) + 3*(p6+p7) - p8) / 9 for X and Y separately.
		/// The weights total 9, so if all eight points equal P the result is P. Callers pass the
		/// nearest corner first, then its two neighbouring edge points, the two adjacent corners,
		/// the far-edge points beside those corners, and the opposite corner last.
		/// </summary>
		internal static PatchPoint ComputeInnerControlPoint(PatchPoint pt1, PatchPoint pt2, PatchPoint pt3, PatchPoint pt4, PatchPoint pt5, PatchPoint pt6, PatchPoint pt7, PatchPoint pt8)
		{
			PatchPoint pt = new PatchPoint();
			pt.X = -4 * pt1.X; 
			pt.X += 6 * (pt2.X + pt3.X);
			pt.X += -2 * (pt4.X + pt5.X);
			pt.X += 3 * (pt6.X + pt7.X);
			pt.X += -1 * pt8.X;
			pt.X /= 9;
			pt.Y = -4 * pt1.Y; 
			pt.Y += 6 * (pt2.Y + pt3.Y);
			pt.Y += -2 * (pt4.Y + pt5.Y);
			pt.Y += 3 * (pt6.Y + pt7.Y);
			pt.Y += -1 * pt8.Y;
			pt.Y /= 9;

			return pt;
		}
		/// <summary>
		/// Halves the patch along its rows currLevel times, then hands each strip to
		/// SubdividePatchVertical for maxLevel halvings the other way. This gives 2^currLevel by
		/// 2^maxLevel pieces of two triangles each; e.g. 2 and 3 give 32 pieces, 64 triangles and
		/// 192 records. Both levels need to start at 1 or more, since recursion ends only when a
		/// decrement reaches exactly zero.
		/// </summary>
		internal static void PrintLine(GraphicShading shading, TensorPatch dep, int currLevel, int maxLevel)
		{
			TensorPatch d1 = new TensorPatch();
			TensorPatch d2 = new TensorPatch();

			SplitPatchHorizontal(dep, d1, d2);

			currLevel--;

			if (currLevel == 0)
			{
				SubdividePatchVertical(d1, shading, maxLevel);
				SubdividePatchVertical(d2, shading, maxLevel);
				return;
			}

			PrintLine(shading, d1, currLevel, maxLevel);
			PrintLine(shading, d2, currLevel, maxLevel);
		}

		/// <summary>
		/// Splits each of the four row curves at its midpoint, so dest1 takes the half toward
		/// column 0 and dest2 the rest. Corner colors (0 at [0][0], 1 at [0][3], 2 at [3][3], 3 at
		/// [3][0]) are averaged on the two edges being cut, and both halves share those midpoint
		/// colors.
		/// </summary>
		internal static void SplitPatchHorizontal(TensorPatch dep, TensorPatch dest1, TensorPatch dest2)
		{
			SplitCurve(dep.points[0], dest1.points[0], dest2.points[0], 1);

			SplitCurve(dep.points[1], dest1.points[1], dest2.points[1], 1);

			SplitCurve(dep.points[2], dest1.points[2], dest2.points[2], 1);

			SplitCurve(dep.points[3], dest1.points[3], dest2.points[3], 1);

			Array.Copy(dep.cornerColors[0], dest1.cornerColors[0], dep.cornerColors[0].Length);

			AverageColors(dest1.cornerColors[1], dep.cornerColors[0], dep.cornerColors[1]);

			AverageColors(dest1.cornerColors[2], dep.cornerColors[2], dep.cornerColors[3]);

			Array.Copy(dep.cornerColors[3], dest1.cornerColors[3], dep.cornerColors[3].Length);

			Array.Copy(dest1.cornerColors[1], dest2.cornerColors[0], dest1.cornerColors[1].Length);

			Array.Copy(dep.cornerColors[1], dest2.cornerColors[1], dep.cornerColors[1].Length);

			Array.Copy(dep.cornerColors[2], dest2.cornerColors[2], dep.cornerColors[2].Length);

			Array.Copy(dest1.cornerColors[2], dest2.cornerColors[3], dest1.cornerColors[2].Length);
		}

		/// <summary>
		/// Loops over dest's length, so both sources need at least that many entries.
		/// </summary>
		internal static void AverageColors(double[] dest, double[] src1, double[] src2)
		{
			for (int i = 0; i < dest.Length; i++)
			{
				dest[i] = (src1[i] + src2[i]) * 0.5;
			}
		}

		/// <summary>
		/// Splits a cubic Bezier at t = 0.5 by repeated midpoints, reading control points at 0,
		/// nIndex, 2*nIndex and 3*nIndex. E.g. x values 0, 3, 6, 9 give 0, 1.5, 3, 4.5 and 4.5, 6,
		/// 7.5, 9. Dest1's last point and dest2's first point come from the same values, so the
		/// halves meet exactly.
		/// </summary>
		internal static void SplitCurve(PatchPoint[] src, PatchPoint[] dest1, PatchPoint[] dest2, int nIndex)
		{
			double midPointX = (src[nIndex].X + src[2 * nIndex].X) * 0.5;
			double midPointY = (src[nIndex].Y + src[2 * nIndex].Y) * 0.5;

			dest1[nIndex].X = (src[0].X + src[nIndex].X) * 0.5;
			dest1[nIndex].Y = (src[0].Y + src[nIndex].Y) * 0.5;

			dest2[2 * nIndex].X = (src[2 * nIndex].X + src[3 * nIndex].X) * 0.5;
			dest2[2 * nIndex].Y = (src[2 * nIndex].Y + src[3 * nIndex].Y) * 0.5;

			// Uses dest1[nIndex] and dest2[2*nIndex] written just above, so these steps must stay
			// in this order.
			dest1[2 * nIndex].X = (dest1[nIndex].X + midPointX) * 0.5;
			dest1[2 * nIndex].Y = (dest1[nIndex].Y + midPointY) * 0.5;

			dest2[nIndex].X = (midPointX + dest2[2 * nIndex].X) * 0.5;
			dest2[nIndex].Y = (midPointY + dest2[2 * nIndex].Y) * 0.5;

			dest1[3 * nIndex].X = (dest1[2 * nIndex].X + dest2[nIndex].X) * 0.5;
			dest1[3 * nIndex].Y = (dest1[2 * nIndex].Y + dest2[nIndex].Y) * 0.5;

			dest2[0].X = (dest1[2 * nIndex].X + dest2[nIndex].X) * 0.5;
			dest2[0].Y = (dest1[2 * nIndex].Y + dest2[nIndex].Y) * 0.5;

			// The outer end points are unchanged by the split and are copied last.
			dest1[0].X = src[0].X;
			dest1[0].Y = src[0].Y;

			dest2[3 * nIndex].X = src[3 * nIndex].X;
			dest2[3 * nIndex].Y = src[3 * nIndex].Y;
		}

		/// <summary>
		/// Halves the patch along its columns currLevel times and emits each final piece through
		/// AddPatchTriangles; the level is decremented before the check, so 1 yields a single split
		/// into two pieces.
		/// </summary>
		internal static void SubdividePatchVertical(TensorPatch dep, GraphicShading shading, int currLevel)
		{
			TensorPatch d1 = new TensorPatch();
			TensorPatch d2 = new TensorPatch();

			SplitPatchVertical(dep, d1, d2);

			currLevel--;

			if (currLevel == 0)
			{
				AddPatchTriangles(d1, shading);
				AddPatchTriangles(d2, shading);
				return;
			}

			SubdividePatchVertical(d1, shading, currLevel);
			SubdividePatchVertical(d2, shading, currLevel);
		}

		internal static void SplitPatchVertical(TensorPatch dep, TensorPatch dest1, TensorPatch dest2)
		{
			for (int j = 0; j < 4; j++)
			{
				// Each column j is gathered into a temporary four-point array so SplitCurve can
				// treat it like a row.
				SplitCurve(new PatchPoint[] { dep.points[0][j], dep.points[1][j], dep.points[2][j], dep.points[3][j] },
					new PatchPoint[] { dest1.points[0][j], dest1.points[1][j], dest1.points[2][j], dest1.points[3][j] },
					new PatchPoint[] { dest2.points[0][j], dest2.points[1][j], dest2.points[2][j], dest2.points[3][j] }, 1);
			}

			Array.Copy(dep.cornerColors[0], dest1.cornerColors[0], dep.cornerColors[0].Length);

			Array.Copy(dep.cornerColors[1], dest1.cornerColors[1], dep.cornerColors[1].Length);

			// Cutting between rows averages colors on the two side edges: 1 with 2, and 0 with 3.
			AverageColors(dest1.cornerColors[2], dep.cornerColors[1], dep.cornerColors[2]);

			AverageColors(dest1.cornerColors[3], dep.cornerColors[0], dep.cornerColors[3]);

			Array.Copy(dest1.cornerColors[3], dest2.cornerColors[0], dest1.cornerColors[3].Length);

			Array.Copy(dest1.cornerColors[2], dest2.cornerColors[1], dest1.cornerColors[2].Length);

			Array.Copy(dep.cornerColors[2], dest2.cornerColors[2], dep.cornerColors[2].Length);

			Array.Copy(dep.cornerColors[3], dest2.cornerColors[3], dep.cornerColors[3].Length);

		}

		/// <summary>
		/// Emits only the four corner points, with their corner colors, as two triangles; the inner
		/// control points shape the result only through the earlier splitting.
		/// </summary>
		internal static void AddPatchTriangles(TensorPatch dep, GraphicShading shading)
		{
			ShadingVertex vt1 = new ShadingVertex();
			ShadingVertex vt2 = new ShadingVertex();
			ShadingVertex vt3 = new ShadingVertex();
			ShadingVertex vt4 = new ShadingVertex();

			vt1.x = dep.points[0][0].X;
			vt1.y = dep.points[0][0].Y;
			// Copies as many values as the vertex's color array holds, so cornerColors rows must
			// be at least that long.
			Array.Copy(dep.cornerColors[0], vt1.colors, vt1.colors.Length);

			vt2.x = dep.points[0][3].X;
			vt2.y = dep.points[0][3].Y;
			Array.Copy(dep.cornerColors[1], vt2.colors, vt2.colors.Length);

			vt3.x = dep.points[3][3].X;
			vt3.y = dep.points[3][3].Y;
			Array.Copy(dep.cornerColors[2], vt3.colors, vt3.colors.Length);

			vt4.x = dep.points[3][0].X;
			vt4.y = dep.points[3][0].Y;
			Array.Copy(dep.cornerColors[3], vt4.colors, vt4.colors.Length);

			AddTrianglesforShadingType1(shading, vt1, vt2, vt3, vt4);
		}
		
		/// <summary>
		/// Evaluates the shading's functions at input, here an (x, y) pair from the function-based
		/// grid. A single function returns its whole output as the color; otherwise function i
		/// supplies component i from its first output, for ColorComponentCount functions.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
        public double[] CalculateColor(double[] input)
        {
	        double[] colors;
			if (m_functions.Length == 1)
	        {
		        colors = m_functions[0].Calculate(input);
		    }
		    else
		    {
		        colors = new double[m_colorSpace.ColorComponentCount];
		        for (int i = 0; i < colors.Length; i++)
		        {
			        double[] result = m_functions[i].Calculate(input);
			        colors[i] = result[0];
			    }
		    }

 	        return colors;
        }

        #endregion
    }
}
