/*
 * Wraps a PDF shading dictionary and keeps a parsed color space next to it. The properties read
 * and write entries of that same dictionary. A static factory reads the ShadingType entry and
 * builds the matching subclass, using this base type for any other value.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
	// ISO 32000-1:2008 - 8.7.4. Shading patterns
	public class PdfShading
	{
		private PdfCosDictionary streamvalues;
		private PdfColorSpace _colorSpace;
		
		internal PdfShading()
		{
			this.streamvalues = new PdfCosDictionaryContainer();
			// Assigning through the setter also writes the RGB color space into the new
			// dictionary.
			this.ColorSpace = new PdfRgbColorSpace();
		}

		internal PdfShading(PdfCosDictionary stream)
		{
			this.streamvalues = stream;
			
			PdfCosObject cosObject = stream[PdfNames.ColorSpace];
			
			// Without a ColorSpace entry the field stays null, so the getter can return null even
			// though the setter rejects null.
			if (cosObject != null)
			{
				this._colorSpace =  PdfColorSpace.CreateFromCosColorSpace(cosObject);
			}
		}

		internal PdfCosDictionary CopyStream
		{
			get
			{
				return this.streamvalues;
			}
		}

		// ISO 32000-1:2008 - Table 77 - Entries in a shading dictionary
		
		public PdfColorSpace ColorSpace
		{
			get
			{
				return this._colorSpace;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("ColorSpace", "ColorSpace cannot be null.");
					
				}
				_colorSpace = value;
				this.streamvalues["/ColorSpace"] = this._colorSpace.SplitSelection;
			}
		}
		
		public bool AntiAlias
		{
			get
			{
				return this.streamvalues.ExitClient("/AntiAlias", false);
			}
			set
			{
				this.streamvalues[PdfNames.AntiAlias] = new PdfCosBoolean(value);
			}
		}
		
		internal static PdfShading CopyAction(PdfCosDictionary stream)
		{
			PdfShading pdfShading = null;
			// The int cast truncates the number, so 2.7 selects case 2; 0 or any value outside 1
			// to 3 falls to the default branch.
			switch ((int)stream.GetKeyValueAsNumber(PdfNames.ShadingType, 0d))
			{
				case 1:
					pdfShading = new PdfFunctionShading(stream);
					break;
				case 2:
					pdfShading = new PdfAxialShading(stream);
					break;
				case 3:
					pdfShading = new PdfRadialShading(stream);
					break;
				default:
					pdfShading = new PdfShading(stream);
					break;
			}
			return pdfShading;
		}

		// updates cos aspect to ensure latest settings
		internal virtual void UpdateAspect()
		{
		}
	}
	

}
