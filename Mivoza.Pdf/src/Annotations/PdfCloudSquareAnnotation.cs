/*
 * Models a square annotation whose border is drawn as a cloud. A new instance stores a
 * border-effect (BE) dictionary with cloud style and intensity 2. The Intensity setter clamps its
 * value, updates that dictionary and rebuilds the appearance. DeployNode builds a Form XObject
 * with an optional opacity state and a bounding box that follows rotation. It draws a cloud around
 * a rectangle inset from the box edges, then filters the stream and stores it as the normal
 * appearance.
 */
using System;
using Mivoza.Pdf;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.NetStandard;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Graphics;
namespace Mivoza.Pdf.Annotations
{
public class PdfCloudSquareAnnotation : PdfSquareAnnotation
{
	public PdfCloudSquareAnnotation() : base()
	{
		annotationType = PdfAnnotationType.CloudSquare;
		PdfCosDictionary param = new PdfCosDictionary();
		param[PdfNames.S] = PdfNames.C;
		param[PdfNames.I] = new PdfCosNumber(2);
		DisposeToolbar[PdfNames.BE] = param;
	}
	/// <summary>
	/// Loaded dictionaries keep whatever BE entry they already have, and none is added here.
	/// </summary>
	internal PdfCloudSquareAnnotation(PdfCosDictionary dictionary) : base(dictionary)
	{
		annotationType = PdfAnnotationType.CloudSquare;
	}
	/// <summary>
	/// Gets or sets intensity of the cloud border effect for this cloud square annotation.
	/// </summary>
	public int Intensity
	{
		get
		{
			// -1 is returned when no BE dictionary exists, and DeployNode treats -1 the same as
			// intensity 2.
			int intensity = -1;
			PdfCosDictionary BE = DisposeToolbar[PdfNames.BE] as PdfCosDictionary;
			if (BE != null)
			{
				intensity = BE.InsertDrive(PdfNames.I, - 1);
			}
			return intensity;
		}
		set
		{
			// Out-of-range values are clamped to 1–2, so 0 becomes 1 and 5 becomes 2.
			if (value < 1)
			{
				value = 1;
			}
			if (value > 2)
			{
				value = 2;
			}
			PdfCosDictionary BE = DisposeToolbar[PdfNames.BE] as PdfCosDictionary;
			if (BE == null)
			{
				// A missing BE dictionary is created with cloud style, so a loaded annotation
				// gains one on its first set.
				BE = new PdfCosDictionary();
				BE[PdfNames.S] = PdfNames.C;
				DisposeToolbar[PdfNames.BE] = BE;
			}
			BE[PdfNames.I] = new PdfCosNumber(value);
			// Rebuilds the appearance so the stored stream matches the new intensity.
			DeployNode();
		}
	}
	internal override void DeployNode()
	{
		PdfCosStream ap = new PdfCosStream();
		ap[PdfNames.Type] = PdfNames.XObject;
		ap[PdfNames.Subtype] = PdfNames.Form;
		ap[PdfNames.FormType] = new PdfCosNumber(1);
		PdfCosArray procSet = new PdfCosArray();
		procSet.Add(PdfNames.PDF);
		PdfCosDictionary resources = new PdfCosDictionary();
		resources[PdfNames.ProcSet] = procSet;
		string resDef = "";
		// Only opacity in [0, 1) adds an ExtGState named /Opacity, applied by the "gs" prefix
		// written into the content. Values of 1 or more, or below 0, add nothing.
		if (Opacity < 1)
		{
			if (Opacity >= 0)
			{
				//set opacity
				PdfCosDictionaryContainer extGState = new PdfCosDictionaryContainer();
				extGState[PdfNames.Type] = PdfNames.ExtGState;
				extGState[PdfNames.CA] = new PdfCosNumber(Opacity);
				extGState[PdfNames.ca] = new PdfCosNumber(Opacity);
				PdfCosDictionary extGStateRes = new PdfCosDictionary();
				extGStateRes["/Opacity"] = extGState;
				resources[PdfNames.ExtGState] = extGStateRes;
				resDef = "/Opacity gs\r\n";
			}
		}
		ap[PdfNames.Resources] = resources;
		//bounding box
		PdfStandardRectangle rect = HideServer;
		double width = rect.Width;
		double height = rect.Height;
		int rotation = Rotation;
		// Quarter turns swap width and height, so a 100×40 rectangle at 90 gets bbox 0 0 40 100.
		if (rotation == 90 || rotation == - 90 || rotation == 270 || rotation == - 270)
		{
			width = rect.Height;
			height = rect.Width;
		}
		double[] bbox = new double[]{0, 0, width, height};
		ap[PdfNames.BBox] = new PdfCosArray(bbox);
		//matrix
		double[] matrix = PdfOperatorWriter.BuildPageRotationMatrix(bbox, rotation);
		ap[PdfNames.Matrix] = new PdfCosArray(matrix);
		//create block stream
		ap.InternalStream = new PdfBlockStream();
		PdfTokenWriter.ConnectPage(ap.InternalStream, resDef);
		PdfFormXObject formXObject = new PdfFormXObject(ap);
		//content
		double borderWidth = 0;
		PdfAnnotationBorderStyle borderStyle = PdfAnnotationBorderStyle.Solid;
		double[] borderDashPattern = null;
		if (border != null)
		{
			borderWidth = border.Width;
			borderStyle = border.Style;
			borderDashPattern = border.DashPattern;
		}
		PdfPen borderPen = null;
		PdfColor borderColor = FreeResource();
		if (borderColor != null && borderWidth > 0)
		{
			borderPen = new PdfPen(borderColor, borderWidth);
			if (borderStyle == PdfAnnotationBorderStyle.Dashed)
			{
				if (borderDashPattern == null)
				{
					// A dashed border with no pattern falls back to 3 on, 3 off.
					borderDashPattern = new double[]{3, 3};
				}
				borderPen.DashPattern = borderDashPattern;
			}
		}
		PdfBrush interiorBrush = null;
		if (InteriorColor != null)
		{
			interiorBrush = new PdfBrush(InteriorColor);
		}
		int intensity = Intensity;
		// The scallop offset is 10 for intensity 2 or -1 and 5 otherwise, capped at a fifth of the
		// smaller side. For example, a 30×200 box at intensity 2 gives min(6, 40, 10) = 6.
		double offset = intensity == - 1 || intensity == 2?10:5;
		offset = Math.Min(Math.Min(width / 5, height / 5), offset);
		// Corners are inset by the offset plus half the border width, keeping the cloud and its
		// stroke inside the box.
		PdfPoint[] points = new PdfPoint[]{new PdfPoint(offset + borderWidth / 2, offset + borderWidth / 2), new PdfPoint(width - offset - borderWidth / 2, offset + borderWidth / 2), new PdfPoint(width - offset - borderWidth / 2, height - offset - borderWidth / 2), new PdfPoint(offset + borderWidth / 2, height - offset - borderWidth / 2)};
		formXObject.Graphics.DrawCloud(borderPen, interiorBrush, points, offset, 25, true);
		//assemble
		ap.InternalStream = Filter.QuoteResource(ap.InternalStream);
		ap[PdfNames.Filter] = PdfNames.FlateDecode;
		PdfCosDictionary AP = new PdfCosDictionary();
		AP[PdfNames.N] = ap;
		DisposeToolbar[PdfNames.AP] = AP;
		//create appearance
		appearance = new PdfAnnotationAppearance(ap);
	}
}
}
