/*
 * Wraps a 3D background dictionary that holds a DeviceRGB color and an extend flag. The color is
 * stored as three numbers from 0 to 1 and converted to and from byte components. The public
 * constructor starts with white and the extend flag off.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
namespace Mivoza.Pdf.Annotations
{
	public class Pdf3DBackground
	{
		private PdfCosDictionary dictionary;
		internal PdfCosDictionary UpdateRegistry
		{
			get
			{
				return this.dictionary;
			}
			set
			{
				this.dictionary = value;
			}
		}
		public PdfRgbColor Color
		{
			get
			{
				PdfRgbColor result = null;
				// Returns null unless /C is an array of exactly three numbers; each is scaled by
				// 255 and rounded by adding 0.5 before truncation, so 0.5 becomes 128 and 1.0
				// becomes 255.
				PdfCosArray pdfCosArray = this.dictionary[PdfNames.C] as PdfCosArray;
				if (pdfCosArray != null)
				{
					if (pdfCosArray.Length == 3)
					{
						byte r = (byte)(pdfCosArray.GetElementAsNumber(0) * 255.0 + 0.5);
						byte g = (byte)(pdfCosArray.GetElementAsNumber(1) * 255.0 + 0.5);
						byte b = (byte)(pdfCosArray.GetElementAsNumber(2) * 255.0 + 0.5);
						result = new PdfRgbColor(r, g, b);
					}
				}
				return result;
			}
			set
			{
				if (value != null)
				{
					PdfCosArray pdfCosArray = new PdfCosArray();
					// Dividing by 255 maps 0–255 back to 0–1, so 128 becomes about 0.502, which
					// the getter reads back as 128.
					pdfCosArray.Add(new PdfCosNumber((double)value.R / 255.0));
					pdfCosArray.Add(new PdfCosNumber((double)value.G / 255.0));
					pdfCosArray.Add(new PdfCosNumber((double)value.B / 255.0));
					this.dictionary[PdfNames.C] = pdfCosArray;
					return;
				}
				this.dictionary[PdfNames.C] = null;
			}
		}
		public bool Extend
		{
			get
			{
				return this.dictionary.ExitClient("/EA", false);
			}
			set
			{
				this.dictionary[PdfNames.EA] = new PdfCosBoolean(value);
			}
		}
		public Pdf3DBackground()
		{
			this.dictionary = new PdfCosDictionaryContainer();
			this.dictionary[PdfNames.Subtype] = PdfNames.SC;
			this.dictionary[PdfNames.Type] = PdfNames._3DBG;
			this.dictionary[PdfNames.CS] = PdfNames.DeviceRGB;
			this.dictionary[PdfNames.EA] = new PdfCosBoolean(false);
			PdfCosArray pdfCosArray = new PdfCosArray(new double[]
			{
				1.0,
				1.0,
				1.0
			});
			this.dictionary[PdfNames.C] = pdfCosArray;
		}
		internal Pdf3DBackground(PdfCosDictionary dictionary)
		{
			this.dictionary = dictionary;
		}
	}
}
