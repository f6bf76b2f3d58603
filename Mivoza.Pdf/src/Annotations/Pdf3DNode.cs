/*
 * Wraps a 3D node dictionary holding a name, an opacity, a visibility flag and a transform matrix,
 * and checks or clamps values before writing them. Reads go straight to the dictionary, so an
 * object built from an existing dictionary reflects its current entries.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
namespace Mivoza.Pdf.Annotations
{
	public class Pdf3DNode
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
		public string Name
		{
			get
			{
				return this.dictionary.SelectSolution("/N", null);
			}
			set
			{
				// Empty strings are rejected with ArgumentNullException just as null is.
				if (string.IsNullOrEmpty(value))
				{
					throw new ArgumentNullException("Name", "Name cannot be null or empty.");
				}
				this.dictionary[PdfNames.N] = new PdfCosString(value);
			}
		}
		public double Opacity
		{
			get
			{
				return this.dictionary.DeployNode("/O", 1.0);
			}
			set
			{
				// Clamps into 0–1, so 1.5 is stored as 1.0 and -0.2 as 0.0.
				if (value < 0.0)
				{
					value = 0.0;
				}
				if (value > 1.0)
				{
					value = 1.0;
				}
				this.dictionary[PdfNames.O] = new PdfCosNumber(value);
			}
		}
		public bool Visible
		{
			get
			{
				return this.dictionary.ExitClient("/V", true);
			}
			set
			{
				this.dictionary[PdfNames.V] = new PdfCosBoolean(value);
			}
		}
		public double[] Matrix
		{
			get
			{
				double[] result = null;
				PdfCosArray pdfCosArray = this.dictionary[PdfNames.M] as PdfCosArray;
				if (pdfCosArray != null)
				{
					result = pdfCosArray.ReplaceContext();
				}
				return result;
			}
			set
			{
				if (value != null)
				{
					// Only a 12-element array is accepted; null instead assigns null to /M.
					if (value.Length != 12)
					{
						throw new ArgumentOutOfRangeException("Matrix", "Matrix array must have 12 elements.");
					}
					PdfCosArray value2 = new PdfCosArray(value);
					this.dictionary[PdfNames.M] = value2;
					return;
				}
				else
				{
					this.dictionary[PdfNames.M] = null;
				}
			}
		}
		public Pdf3DNode()
		{
			this.dictionary = new PdfCosDictionaryContainer();
			// The setter clamps 100.0 down to 1.0, so new nodes start fully opaque.
			this.Opacity = 100.0;
		}
		internal Pdf3DNode(PdfCosDictionary dictionary)
		{
			this.dictionary = dictionary;
		}
	}
}
