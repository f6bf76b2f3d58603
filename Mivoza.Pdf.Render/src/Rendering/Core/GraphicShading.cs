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

		internal const int Subdivisions = 32;

		private PdfCosDictionary m_cosShading = null;
		private int m_type;
		private double[] m_bbox;
		private PdfColorSpace m_colorSpace;
		private PdfMatrix m_matrix;
		private PdfMatrix m_ctm;
		private bool m_useBackground;
		private double[] m_background;
		private bool m_useFunction;
		private double[][] m_function;
		private bool[] m_extend;
		private List<double> m_mesh;
		private PdfFunction[] m_functions;

		#endregion
		#region Constructor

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

		[EditorBrowsable(EditorBrowsableState.Never)]
        public BoundingBox GetBounds(PdfMatrix matrix)
		{
		    int l = 0;
		    PdfPoint point = new PdfPoint();
		    matrix = new PdfMatrix(matrix);
		    matrix.Multiply(m_matrix, false);
		    int streamSize = m_useFunction ? 3 : 2 + m_colorSpace.ColorComponentCount;
		    int numTriangles = m_mesh.Count/streamSize;
		    if (m_type == 0 || m_type == 1)
		    {
		        return new BoundingBox(1, 1, -1, -1);
		    }
		    if (numTriangles == 0)
		    {
		        return new BoundingBox(0, 0, 0, 0);
		    }
		    point.X = m_mesh[0];
		    point.Y = m_mesh[1];
		    l += streamSize;
		    point = matrix.TransformPoint(point);
		    double x1 = point.X;
		    double x2 = x1;
		    double y1 = point.Y;
		    double y2 = y1;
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

		internal static GraphicShading SortConnection(PdfCosDictionary cosShading)
		{
			List<PdfFunction> lstFunctions = new List<PdfFunction>();

			GraphicShading retVal = new GraphicShading(cosShading);

			int shadingTypeCos = (int)cosShading.GetKeyValueAsNumber(PdfNames.ShadingType, -1);

			if ((object)cosShading[PdfNames.ColorSpace] == null)
			{
				return null;
			}

			retVal.ColorSpace = PdfColorSpace.CreateFromCosColorSpace(cosShading[PdfNames.ColorSpace]);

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

			retVal.Functions = lstFunctions.ToArray();
			retVal.UseFunction = true;

			bool start = false;
			bool end = false;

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

			if (shadingTypeCos >= 4 && shadingTypeCos <= 7)
			{
				stm = (cosShading as PdfCosStream).DecodedStream;
			}

			if (shadingTypeCos == 1)
			{
				AddFunctionBasedData(cosShading, retVal, lstFunctions[0]);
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

		private static void AddFunctionBasedData(PdfCosDictionary cosShading, GraphicShading shading, PdfFunction func)
		{
			ViewQueue[] arr = new ViewQueue[]{ new ViewQueue(), new ViewQueue(), new ViewQueue(), new ViewQueue()};

			double xMin = 0;
			double yMin = 0;
			double xMax = 1;
			double yMax = 1;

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
				double minY = yMin + (yMax - yMin) * y / 32.0;
				double maxY = yMin + (yMax - yMin) * (y + 1) / 32.0;

				for (int x = 0; x < Subdivisions; x++)
				{
					double minX = xMin + (xMax - xMin) * x / 32.0;
					double maxX = xMin + (xMax - xMin) * (x + 1) / 32.0;
					arr[0].lastVariable = minX;
					arr[0].valuesPosition = minY;
					arr[1].lastVariable = maxX;
					arr[1].valuesPosition = minY;
					arr[2].lastVariable = maxX;
					arr[2].valuesPosition = maxY;
					arr[3].lastVariable = minX;
					arr[3].valuesPosition = maxY;

					for (int i = 0; i < 4; i++)
					{
						xyParameters[0] = arr[i].lastVariable;
						xyParameters[1] = arr[i].valuesPosition;

						arr[i].variableCache = func.Calculate(xyParameters);
						dummyPt.X = arr[i].lastVariable;
						dummyPt.Y = arr[i].valuesPosition;
						dummyPt = mat.TransformPoint(dummyPt.X, dummyPt.Y);
						arr[i].lastVariable = dummyPt.X;
						arr[i].valuesPosition = dummyPt.Y;
					}

					AddTrianglesforShadingType1(shading, arr[0], arr[1], arr[2], arr[3]);
				}
			}
		}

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

			BuildFunctionTable(shading, lstFunctions, xMin, xMax);
			shading.Type = 0;

			shading.Extend[0] = start;
			shading.Extend[1] = end;


			ViewQueue vt1 = new ViewQueue();
			vt1.lastVariable = startX;
			vt1.valuesPosition = startY;
			vt1.variableCache[0] = 0;
			AddVertex(shading, vt1);

			ViewQueue vt2 = new ViewQueue();
			vt2.lastVariable = endX;
			vt2.valuesPosition = endY;
			vt2.variableCache[0] = 0;
			AddVertex(shading, vt2);
		}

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


			ViewQueue vt1 = new ViewQueue();
			vt1.lastVariable = startX;
			vt1.valuesPosition = startY;
			vt1.variableCache[0] = radiusStart;
			AddVertex(shading, vt1);

			ViewQueue vt2 = new ViewQueue();
			vt2.lastVariable = endX;
			vt2.valuesPosition = endY;
			vt2.variableCache[0] = radiusEnd;
			AddVertex(shading, vt2);
		}

		internal static void AddFreeFormGouraudData(PdfCosDictionary cosShading, GraphicShading shading, List<PdfFunction> lstFunctions, Stream stm)
		{
			int nColors = 0;
			DeploymentSettings dec = ReadMeshSettings(cosShading);

			if (lstFunctions.Count > 0)
			{
				nColors = 1;
				BuildFunctionTable(shading, lstFunctions, dec.sessionCollection[0], dec.activeOptions[0]);
			}
			else
			{
				nColors = shading.ColorSpace.ColorComponentCount;
			}

			ViewQueue[] vertexBuffer = new ViewQueue[] { new ViewQueue(), new ViewQueue(), new ViewQueue() };

			ViewQueue currVertex;

			BitStreamReader reader = new BitStreamReader(stm);
			while (reader.MoreData)
			{
				int flag = reader.ReadBits(dec.valuesPosition);

				currVertex = new ViewQueue();

				currVertex.lastVariable = ReadValueScaled(reader, dec.variableCache, dec.userDataID, dec.categoryDisposed);
				currVertex.valuesPosition = ReadValueScaled(reader, dec.variableCache, dec.parentColor, dec.nodePosition);

				for (int nComp = 0; nComp < nColors; nComp++)
				{
					currVertex.variableCache[nComp] = ReadValueScaled(reader, dec.variableLength, dec.sessionCollection[nComp], dec.activeOptions[nComp]);
				}

				if (flag == 0)
				{
					vertexBuffer[0] = currVertex;

					reader.ReadBits(dec.valuesPosition);

					vertexBuffer[1].lastVariable = ReadValueScaled(reader, dec.variableCache, dec.userDataID, dec.categoryDisposed);
					vertexBuffer[1].valuesPosition = ReadValueScaled(reader, dec.variableCache, dec.parentColor, dec.nodePosition);

					for (int nComp = 0; nComp < nColors; nComp++)
					{
						vertexBuffer[1].variableCache[nComp] = ReadValueScaled(reader, dec.variableLength, dec.sessionCollection[nComp], dec.activeOptions[nComp]);
					}

					reader.ReadBits(dec.valuesPosition);

					vertexBuffer[2].lastVariable = ReadValueScaled(reader, dec.variableCache, dec.userDataID, dec.categoryDisposed);
					vertexBuffer[2].valuesPosition = ReadValueScaled(reader, dec.variableCache, dec.parentColor, dec.nodePosition);

					for (int nComp = 0; nComp < nColors; nComp++)
					{
						vertexBuffer[2].variableCache[nComp] = ReadValueScaled(reader, dec.variableLength, dec.sessionCollection[nComp], dec.activeOptions[nComp]);
					}

					AddTrianglesforShadingType4(shading, vertexBuffer[0], vertexBuffer[1], vertexBuffer[2]);
				}
				else if (flag == 1)
				{
					vertexBuffer[0] = vertexBuffer[1];
					vertexBuffer[1] = vertexBuffer[2];

					vertexBuffer[2] = currVertex;

					AddTrianglesforShadingType4(shading, vertexBuffer[0], vertexBuffer[1], vertexBuffer[2]);
				}
				else if (flag == 2)
				{
					vertexBuffer[1] = vertexBuffer[2];

					vertexBuffer[2] = currVertex;

					AddTrianglesforShadingType4(shading, vertexBuffer[0], vertexBuffer[1], vertexBuffer[2]);
				}
			}
		}

		internal static void AddLatticeFormGouraudData(PdfCosDictionary cosShading, GraphicShading shading, List<PdfFunction> lstFunctions, Stream stm)
		{
			int nColors = 0;
			DeploymentSettings dec = ReadMeshSettings(cosShading);

			if (lstFunctions.Count > 0)
			{
				nColors = 1;
				BuildFunctionTable(shading, lstFunctions, dec.sessionCollection[0], dec.activeOptions[0]);
			}
			else
			{
				nColors = shading.ColorSpace.ColorComponentCount;
			}

			long bitsPerVertex = 2L * dec.variableCache + (long)nColors * dec.variableLength;
			if (stm != null && stm.CanSeek && (long)dec.lastVariable * bitsPerVertex > (stm.Length - stm.Position) * 8L)
			{
				return;
			}

			ViewQueue[] verticesPerRow = new ViewQueue[dec.lastVariable];
			ViewQueue[] priorVertices = new ViewQueue[dec.lastVariable];

			for (int i = 0; i < dec.lastVariable; i++)
			{
				verticesPerRow[i] = new ViewQueue();
				priorVertices[i] = new ViewQueue();
			}

			bool isFirstScanLine = true;

			BitStreamReader reader = new BitStreamReader(stm);
			while (reader.MoreData)
			{
				for (int i = 0; i < dec.lastVariable; i++)
				{
					verticesPerRow[i].lastVariable = ReadValueScaled(reader, dec.variableCache, dec.userDataID, dec.categoryDisposed);
					verticesPerRow[i].valuesPosition = ReadValueScaled(reader, dec.variableCache, dec.parentColor, dec.nodePosition);

					for (int nComp = 0; nComp < nColors; nComp++)
					{
						verticesPerRow[i].variableCache[nComp] = ReadValueScaled(reader, dec.variableLength, dec.sessionCollection[nComp], dec.activeOptions[nComp]);
					}
				}

				if (!isFirstScanLine)
				{
					for (int nColumn = 0; nColumn < dec.lastVariable - 1; nColumn++)
					{
						AddTrianglesforShadingType1(shading, priorVertices[nColumn], priorVertices[nColumn + 1], verticesPerRow[nColumn + 1], verticesPerRow[nColumn]);
					}
				}

				ViewQueue[] temp = priorVertices;
				priorVertices = verticesPerRow;
				verticesPerRow = temp;

				isFirstScanLine = false;
			}
		}

		private static void AddTrianglesforShadingType1(GraphicShading shading, ViewQueue vt1, ViewQueue vt2, ViewQueue vt3, ViewQueue vt4)
		{
			AddTrianglesforShadingType4(shading, vt1, vt2, vt4);
			AddTrianglesforShadingType4(shading, vt2, vt4, vt3);
		}

		private static void AddTrianglesforShadingType4(GraphicShading shading, ViewQueue vt1, ViewQueue vt2, ViewQueue vt3)
		{
			AddVertex(shading, vt1);
			AddVertex(shading, vt2);
			AddVertex(shading, vt3);
		}

		private static void AddVertex(GraphicShading shading, ViewQueue vt)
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

			shading.Mesh.Add(vt.lastVariable);
			shading.Mesh.Add(vt.valuesPosition);

			for (int i = 0; i < nColour; i++)
			{
				shading.Mesh.Add(vt.variableCache[i]);
			}
		}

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
				temp[0] = xMin + (i / 255.0) * (xMax - xMin);
				double[] colour = func.Calculate(temp);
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
					shading.Function[i][j] = colour[0];
				}

				shading.Function[i][j] = 1;
			}
		}

		internal static DeploymentSettings ReadMeshSettings(PdfCosDictionary cosShading)
		{

			int i;
			int nComps;

			DeploymentSettings dec = new DeploymentSettings();

			dec.userDataID = dec.parentColor = 0;
			dec.categoryDisposed = dec.nodePosition = 1;

			for (i = 0; i < dec.sessionCollection.Length; i++)
			{
				dec.sessionCollection[i] = 0;
				dec.activeOptions[i] = 1;
			}

			dec.lastVariable = (int)cosShading.GetKeyValueAsNumber(PdfNames.VerticesPerRow, 0);
			dec.valuesPosition = (int)cosShading.GetKeyValueAsNumber(PdfNames.BitsPerFlag, 0);
			dec.variableCache = (int)cosShading.GetKeyValueAsNumber(PdfNames.BitsPerCoordinate, 0);
			dec.variableLength = (int)cosShading.GetKeyValueAsNumber(PdfNames.BitsPerComponent, 0);

			PdfCosArray cosArr = cosShading[PdfNames.Decode] as PdfCosArray;

			if (cosArr != null)
			{
				if (cosArr.Length == 6)
				{
					double[] dbl = CosArrayReader.ToDoubleArray(cosArr);
					nComps = (dbl.Length - 4) / 2;

					dec.userDataID = dbl[0];
					dec.categoryDisposed = dbl[1];
					dec.parentColor = dbl[2];
					dec.nodePosition = dbl[3];

					for (i = 0; i < nComps; i++)
					{
						dec.sessionCollection[i] = dbl[4 + i * 2];
						dec.activeOptions[i] = dbl[5 + i * 2];
					}
				}
			}

			if (dec.lastVariable < 2)
			{
				dec.lastVariable = 2;
			}

			if (dec.valuesPosition != 2 && dec.valuesPosition != 4 && dec.valuesPosition != 8)
			{
				dec.valuesPosition = 8;
			}

			if (dec.variableCache != 1 && dec.variableCache != 2 && dec.variableCache != 4 && dec.variableCache != 8 && dec.variableCache != 12 && dec.variableCache != 16 && dec.variableCache != 24 && dec.variableCache != 32)
			{
				dec.variableCache = 8;
			}

			if (dec.variableLength != 1 && dec.variableLength != 2 && dec.variableLength != 4 && dec.variableLength != 8 && dec.variableLength != 12 && dec.variableLength != 16)
			{
				dec.variableLength = 8;
			}

			return dec;
		}

		internal static double ReadValueScaled(BitStreamReader reader, int bitsPerValue, double min, double max)
		{
			double maxValue = 1 / (Math.Pow(2, bitsPerValue) - 1);
			return min + ((uint)reader.ReadBits(bitsPerValue) * (max - min) * maxValue);
		}

		internal static StreamDesigner DeployClient(int nParts, MethodAttribute[] ptData)
		{
			StreamDesigner dep = new StreamDesigner();

			if (nParts == 6)
			{
				dep.lastVariable[0][0] = ptData[0];
				dep.lastVariable[0][1] = ptData[1];
				dep.lastVariable[0][2] = ptData[2];
				dep.lastVariable[0][3] = ptData[3];
				dep.lastVariable[1][3] = ptData[4];
				dep.lastVariable[2][3] = ptData[5];
				dep.lastVariable[3][3] = ptData[6];
				dep.lastVariable[3][2] = ptData[7];
				dep.lastVariable[3][1] = ptData[8];
				dep.lastVariable[3][0] = ptData[9];
				dep.lastVariable[2][0] = ptData[10];
				dep.lastVariable[1][0] = ptData[11];

				dep.lastVariable[1][1] = ComputeInnerControlPoint(dep.lastVariable[0][0], dep.lastVariable[0][1], dep.lastVariable[1][0], dep.lastVariable[0][3], dep.lastVariable[3][0], dep.lastVariable[3][1], dep.lastVariable[1][3], dep.lastVariable[3][3]);
				dep.lastVariable[1][2] = ComputeInnerControlPoint(dep.lastVariable[0][3], dep.lastVariable[0][2], dep.lastVariable[1][3], dep.lastVariable[0][0], dep.lastVariable[3][3], dep.lastVariable[3][2], dep.lastVariable[1][0], dep.lastVariable[3][0]);
				dep.lastVariable[2][1] = ComputeInnerControlPoint(dep.lastVariable[3][0], dep.lastVariable[3][1], dep.lastVariable[2][0], dep.lastVariable[3][3], dep.lastVariable[0][0], dep.lastVariable[0][1], dep.lastVariable[2][3], dep.lastVariable[0][3]);
				dep.lastVariable[2][2] = ComputeInnerControlPoint(dep.lastVariable[3][3], dep.lastVariable[3][2], dep.lastVariable[2][3], dep.lastVariable[3][0], dep.lastVariable[0][3], dep.lastVariable[0][2], dep.lastVariable[2][0], dep.lastVariable[0][0]);
			}
			else if (nParts == 7)
			{
				dep.lastVariable[0][0] = ptData[0];
				dep.lastVariable[0][1] = ptData[1];
				dep.lastVariable[0][2] = ptData[2];
				dep.lastVariable[0][3] = ptData[3];
				dep.lastVariable[1][3] = ptData[4];
				dep.lastVariable[2][3] = ptData[5];
				dep.lastVariable[3][3] = ptData[6];
				dep.lastVariable[3][2] = ptData[7];
				dep.lastVariable[3][1] = ptData[8];
				dep.lastVariable[3][0] = ptData[9];
				dep.lastVariable[2][0] = ptData[10];
				dep.lastVariable[1][0] = ptData[11];

				dep.lastVariable[1][1] = ptData[12];
				dep.lastVariable[1][2] = ptData[13];
				dep.lastVariable[2][2] = ptData[14];
				dep.lastVariable[2][1] = ptData[15];
			}

			return dep;
		}

		internal static MethodAttribute ComputeInnerControlPoint(MethodAttribute pt1, MethodAttribute pt2, MethodAttribute pt3, MethodAttribute pt4, MethodAttribute pt5, MethodAttribute pt6, MethodAttribute pt7, MethodAttribute pt8)
		{
			MethodAttribute pt = new MethodAttribute();
			pt.BuildBuilder = -4 * pt1.BuildBuilder; 
			pt.BuildBuilder += 6 * (pt2.BuildBuilder + pt3.BuildBuilder);
			pt.BuildBuilder += -2 * (pt4.BuildBuilder + pt5.BuildBuilder);
			pt.BuildBuilder += 3 * (pt6.BuildBuilder + pt7.BuildBuilder);
			pt.BuildBuilder += -1 * pt8.BuildBuilder;
			pt.BuildBuilder /= 9;
			pt.SearchPlugin = -4 * pt1.SearchPlugin; 
			pt.SearchPlugin += 6 * (pt2.SearchPlugin + pt3.SearchPlugin);
			pt.SearchPlugin += -2 * (pt4.SearchPlugin + pt5.SearchPlugin);
			pt.SearchPlugin += 3 * (pt6.SearchPlugin + pt7.SearchPlugin);
			pt.SearchPlugin += -1 * pt8.SearchPlugin;
			pt.SearchPlugin /= 9;

			return pt;
		}
		internal static void PrintLine(GraphicShading shading, StreamDesigner dep, int currLevel, int maxLevel)
		{
			StreamDesigner d1 = new StreamDesigner();
			StreamDesigner d2 = new StreamDesigner();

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

		internal static void SplitPatchHorizontal(StreamDesigner dep, StreamDesigner dest1, StreamDesigner dest2)
		{
			SplitCurve(dep.lastVariable[0], dest1.lastVariable[0], dest2.lastVariable[0], 1);

			SplitCurve(dep.lastVariable[1], dest1.lastVariable[1], dest2.lastVariable[1], 1);

			SplitCurve(dep.lastVariable[2], dest1.lastVariable[2], dest2.lastVariable[2], 1);

			SplitCurve(dep.lastVariable[3], dest1.lastVariable[3], dest2.lastVariable[3], 1);

			Array.Copy(dep.valuesPosition[0], dest1.valuesPosition[0], dep.valuesPosition[0].Length);

			AverageColors(dest1.valuesPosition[1], dep.valuesPosition[0], dep.valuesPosition[1]);

			AverageColors(dest1.valuesPosition[2], dep.valuesPosition[2], dep.valuesPosition[3]);

			Array.Copy(dep.valuesPosition[3], dest1.valuesPosition[3], dep.valuesPosition[3].Length);

			Array.Copy(dest1.valuesPosition[1], dest2.valuesPosition[0], dest1.valuesPosition[1].Length);

			Array.Copy(dep.valuesPosition[1], dest2.valuesPosition[1], dep.valuesPosition[1].Length);

			Array.Copy(dep.valuesPosition[2], dest2.valuesPosition[2], dep.valuesPosition[2].Length);

			Array.Copy(dest1.valuesPosition[2], dest2.valuesPosition[3], dest1.valuesPosition[2].Length);
		}

		internal static void AverageColors(double[] dest, double[] src1, double[] src2)
		{
			for (int i = 0; i < dest.Length; i++)
			{
				dest[i] = (src1[i] + src2[i]) * 0.5;
			}
		}

		internal static void SplitCurve(MethodAttribute[] src, MethodAttribute[] dest1, MethodAttribute[] dest2, int nIndex)
		{
			double midPointX = (src[nIndex].BuildBuilder + src[2 * nIndex].BuildBuilder) * 0.5;
			double midPointY = (src[nIndex].SearchPlugin + src[2 * nIndex].SearchPlugin) * 0.5;

			dest1[nIndex].BuildBuilder = (src[0].BuildBuilder + src[nIndex].BuildBuilder) * 0.5;
			dest1[nIndex].SearchPlugin = (src[0].SearchPlugin + src[nIndex].SearchPlugin) * 0.5;

			dest2[2 * nIndex].BuildBuilder = (src[2 * nIndex].BuildBuilder + src[3 * nIndex].BuildBuilder) * 0.5;
			dest2[2 * nIndex].SearchPlugin = (src[2 * nIndex].SearchPlugin + src[3 * nIndex].SearchPlugin) * 0.5;

			dest1[2 * nIndex].BuildBuilder = (dest1[nIndex].BuildBuilder + midPointX) * 0.5;
			dest1[2 * nIndex].SearchPlugin = (dest1[nIndex].SearchPlugin + midPointY) * 0.5;

			dest2[nIndex].BuildBuilder = (midPointX + dest2[2 * nIndex].BuildBuilder) * 0.5;
			dest2[nIndex].SearchPlugin = (midPointY + dest2[2 * nIndex].SearchPlugin) * 0.5;

			dest1[3 * nIndex].BuildBuilder = (dest1[2 * nIndex].BuildBuilder + dest2[nIndex].BuildBuilder) * 0.5;
			dest1[3 * nIndex].SearchPlugin = (dest1[2 * nIndex].SearchPlugin + dest2[nIndex].SearchPlugin) * 0.5;

			dest2[0].BuildBuilder = (dest1[2 * nIndex].BuildBuilder + dest2[nIndex].BuildBuilder) * 0.5;
			dest2[0].SearchPlugin = (dest1[2 * nIndex].SearchPlugin + dest2[nIndex].SearchPlugin) * 0.5;

			dest1[0].BuildBuilder = src[0].BuildBuilder;
			dest1[0].SearchPlugin = src[0].SearchPlugin;

			dest2[3 * nIndex].BuildBuilder = src[3 * nIndex].BuildBuilder;
			dest2[3 * nIndex].SearchPlugin = src[3 * nIndex].SearchPlugin;
		}

		internal static void SubdividePatchVertical(StreamDesigner dep, GraphicShading shading, int currLevel)
		{
			StreamDesigner d1 = new StreamDesigner();
			StreamDesigner d2 = new StreamDesigner();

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

		internal static void SplitPatchVertical(StreamDesigner dep, StreamDesigner dest1, StreamDesigner dest2)
		{
			SplitCurve(dep.lastVariable[0], dest1.lastVariable[0], dest2.lastVariable[0], 4);

			SplitCurve(dep.lastVariable[0], dest1.lastVariable[0], dest2.lastVariable[0], 4);

			SplitCurve(dep.lastVariable[0], dest1.lastVariable[0], dest2.lastVariable[0], 4);

			SplitCurve(dep.lastVariable[0], dest1.lastVariable[0], dest2.lastVariable[0], 4);

			Array.Copy(dep.valuesPosition[0], dest1.valuesPosition[0], dep.valuesPosition[0].Length);

			Array.Copy(dep.valuesPosition[1], dest1.valuesPosition[1], dep.valuesPosition[1].Length);

			AverageColors(dest1.valuesPosition[2], dep.valuesPosition[1], dep.valuesPosition[2]);

			AverageColors(dest1.valuesPosition[3], dep.valuesPosition[0], dep.valuesPosition[3]);

			Array.Copy(dest1.valuesPosition[3], dest2.valuesPosition[0], dest1.valuesPosition[3].Length);

			Array.Copy(dest1.valuesPosition[2], dest2.valuesPosition[1], dest1.valuesPosition[2].Length);

			Array.Copy(dep.valuesPosition[2], dest2.valuesPosition[2], dep.valuesPosition[2].Length);

			Array.Copy(dep.valuesPosition[3], dest2.valuesPosition[3], dep.valuesPosition[3].Length);

		}

		internal static void AddPatchTriangles(StreamDesigner dep, GraphicShading shading)
		{
			ViewQueue vt1 = new ViewQueue();
			ViewQueue vt2 = new ViewQueue();
			ViewQueue vt3 = new ViewQueue();
			ViewQueue vt4 = new ViewQueue();

			vt1.lastVariable = dep.lastVariable[0][0].BuildBuilder;
			vt1.valuesPosition = dep.lastVariable[0][0].SearchPlugin;
			Array.Copy(dep.valuesPosition[0], vt1.variableCache, vt1.variableCache.Length);

			vt2.lastVariable = dep.lastVariable[0][3].BuildBuilder;
			vt2.valuesPosition = dep.lastVariable[0][3].SearchPlugin;
			Array.Copy(dep.valuesPosition[1], vt2.variableCache, vt2.variableCache.Length);

			vt3.lastVariable = dep.lastVariable[3][3].BuildBuilder;
			vt3.valuesPosition = dep.lastVariable[3][3].SearchPlugin;
			Array.Copy(dep.valuesPosition[2], vt3.variableCache, vt3.variableCache.Length);

			vt4.lastVariable = dep.lastVariable[3][0].BuildBuilder;
			vt4.valuesPosition = dep.lastVariable[3][0].SearchPlugin;
			Array.Copy(dep.valuesPosition[3], vt4.variableCache, vt4.variableCache.Length);

			AddTrianglesforShadingType1(shading, vt1, vt2, vt3, vt4);
		}
		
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
