/*
 * Wraps a PDF dictionary describing a 3D cross section and exposes its entries as typed
 * properties. Each getter reads the backing dictionary on every access and returns null or a
 * default when an entry is absent or has the wrong shape. Each setter builds a new COS object and
 * assigns it to the key, or assigns null when given null. Colours are stored as a /DeviceRGB name
 * followed by three components from 0 to 1, and are turned back into bytes with rounding.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
namespace Mivoza.Pdf.Annotations
{
	public class Pdf3DCrossSection
	{
		private PdfCosDictionary dictionary;
		/// <summary>
		/// Lets other code in the assembly reach the backing dictionary; assigning a new one
		/// redirects every later property read and write.
		/// </summary>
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
		public double[] CenterOfRotation
		{
			get
			{
				double[] result = null;
				PdfCosArray pdfCosArray = this.dictionary[PdfNames.C] as PdfCosArray;
				if (pdfCosArray != null)
				{
					// Unlike the setter, the getter does not check the length of the stored array.
					result = pdfCosArray.ReplaceContext();
				}
				return result;
			}
			set
			{
				if (value != null)
				{
					if (value.Length != 3)
					{
						// Only three-element arrays are accepted; null removes /C.
						throw new ArgumentOutOfRangeException("Center", "Center array must have 3 elements.");
					}
					PdfCosArray value2 = new PdfCosArray(value);
					this.dictionary[PdfNames.C] = value2;
					return;
				}
				else
				{
					this.dictionary[PdfNames.C] = null;
				}
			}
		}
		public object[] Orientation
		{
			get
			{
				object[] result = null;
				PdfCosArray pdfCosArray = this.dictionary[PdfNames.O] as PdfCosArray;
				if (pdfCosArray != null)
				{
					// The result takes the stored array's length, so a file-supplied /O with more
					// or fewer than three entries is returned as-is.
					result = new object[pdfCosArray.Length];
					for (int i = 0; i < result.Length; i++)
					{
						// Entries may be null; PDF null elements map to C# null rather than a
						// number.
						if (pdfCosArray.SortPath(i) is PdfCosNull)
						{
							result[i] = null;
						}
						else
						{
							result[i] = pdfCosArray.GetElementAsNumber(i);
						}
					}
				}
				return result;
			}
			set
			{
				if (value != null)
				{
					if (value.Length != 3)
					{
						throw new ArgumentOutOfRangeException("Orientation", "Orientation array must have 3 elements.");
					}
					// A new array is built, so an array previously read from /O is left unchanged.
					PdfCosArray pdfCosArray = new PdfCosArray();
					for (int i = 0; i < value.Length; i++)
					{
						if (value[i] == null)
						{
							pdfCosArray.Add(new PdfCosNull());
						}
						else
						{
							// Non-null entries are converted to double, so an int or float
							// in the array is accepted as well.
							pdfCosArray.Add(new PdfCosNumber(Convert.ToDouble(value[i])));
						}
					}
					this.dictionary[PdfNames.O] = pdfCosArray;
					return;
				}
				else
				{
					this.dictionary[PdfNames.O] = null;
				}
			}
		}
		public double Opacity
		{
			get
			{
				// A missing /PO reads as 0.5, the same value the public constructor writes.
				return this.dictionary.DeployNode("/PO", 0.5);
			}
			set
			{
				// Clamped to the 0 to 1 range before storing.
				if (value < 0.0)
				{
					value = 0.0;
				}
				if (value > 1.0)
				{
					value = 1.0;
				}
				this.dictionary[PdfNames.PO] = new PdfCosNumber(value);
			}
		}
		public PdfRgbColor Color
		{
			get
			{
				PdfRgbColor result = null;
				PdfCosArray pdfCosArray = this.dictionary[PdfNames.PC] as PdfCosArray;
				if (pdfCosArray != null)
				{
					// The four-element array is a colour-space name followed by three components,
					// so reading starts at index 1.
					if (pdfCosArray.Length == 4)
					{
						// Components are scaled back to 0 to 255 and rounded by adding 0.5 before
						// truncation; for example 0.5 * 255 = 127.5, plus 0.5 gives 128. An array
						// of any length other than four reads as null.
						byte r = (byte)(pdfCosArray.GetElementAsNumber(1) * 255.0 + 0.5);
						byte g = (byte)(pdfCosArray.GetElementAsNumber(2) * 255.0 + 0.5);
						byte b = (byte)(pdfCosArray.GetElementAsNumber(3) * 255.0 + 0.5);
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
					// Always tagged /DeviceRGB; the getter skips the first element without
					// checking the name.
					pdfCosArray.Add(new PdfCosName("/DeviceRGB"));
					// For example, R = 128 is stored as about 0.502, and the getter turns that
					// back into 128.
					pdfCosArray.Add(new PdfCosNumber((double)value.R / 255.0));
					pdfCosArray.Add(new PdfCosNumber((double)value.G / 255.0));
					pdfCosArray.Add(new PdfCosNumber((double)value.B / 255.0));
					this.dictionary[PdfNames.PC] = pdfCosArray;
					return;
				}
				this.dictionary[PdfNames.PC] = null;
			}
		}
		public bool VisibleIntersection
		{
			get
			{
				// A missing /IV reads as false.
				return this.dictionary.ExitClient("/IV", false);
			}
			set
			{
				this.dictionary[PdfNames.IV] = new PdfCosBoolean(value);
			}
		}
		public PdfRgbColor IntersectionColor
		{
			get
			{
				PdfRgbColor result = null;
				PdfCosArray pdfCosArray = this.dictionary[PdfNames.IC] as PdfCosArray;
				if (pdfCosArray != null)
				{
					// Decoded the same way as Color, so a wrong-length array yields null.
					if (pdfCosArray.Length == 4)
					{
						byte r = (byte)(pdfCosArray.GetElementAsNumber(1) * 255.0 + 0.5);
						byte g = (byte)(pdfCosArray.GetElementAsNumber(2) * 255.0 + 0.5);
						byte b = (byte)(pdfCosArray.GetElementAsNumber(3) * 255.0 + 0.5);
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
					pdfCosArray.Add(new PdfCosName("/DeviceRGB"));
					pdfCosArray.Add(new PdfCosNumber((double)value.R / 255.0));
					pdfCosArray.Add(new PdfCosNumber((double)value.G / 255.0));
					pdfCosArray.Add(new PdfCosNumber((double)value.B / 255.0));
					this.dictionary[PdfNames.IC] = pdfCosArray;
					return;
				}
				this.dictionary[PdfNames.IC] = null;
			}
		}
		public Pdf3DCrossSection()
		{
			// Only /PO and /IV are written, so /C, /O, /PC and /IC start absent and their getters
			// return null.
			this.dictionary = new PdfCosDictionaryContainer();
			this.dictionary[PdfNames.PO] = new PdfCosNumber(0.5);
			this.dictionary[PdfNames.IV] = new PdfCosBoolean(false);
		}
		internal Pdf3DCrossSection(PdfCosDictionary dictionary)
		{
			// The reference is kept as-is, so the setters change the caller's dictionary in place.
			this.dictionary = dictionary;
		}
	}
}
