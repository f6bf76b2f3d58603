/*
 * Wraps a 3D lighting-scheme dictionary and exposes its subtype as a Pdf3DLightingStyle. The
 * setter writes the enum member's name as a PDF name, and the getter compares it against twelve
 * known names. A stored name therefore reads back correctly only when the enum member and the
 * compared string are spelled alike.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
namespace Mivoza.Pdf.Annotations
{
	public class Pdf3DLightingScheme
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
		public Pdf3DLightingStyle Style
		{
			get
			{
				Pdf3DLightingStyle result = Pdf3DLightingStyle.Artwork;
				// Each known name returns its style at once; a missing or unrecognised subtype
				// falls through to Artwork, the same style the public constructor sets.
				string subtype = this.dictionary.SelectSolution("/Subtype", "/Artwork");
				if (subtype != null)
				{
					if (subtype == "/Artwork")
					{
						result = Pdf3DLightingStyle.Artwork;
						return result;
					}
					if (subtype == "/None")
					{
						result = Pdf3DLightingStyle.None;
						return result;
					}
					if (subtype == "/White")
					{
						result = Pdf3DLightingStyle.White;
						return result;
					}
					if (subtype == "/Day")
					{
						result = Pdf3DLightingStyle.Day;
						return result;
					}
					if (subtype == "/Night")
					{
						result = Pdf3DLightingStyle.Night;
						return result;
					}
					if (subtype == "/Hard")
					{
						result = Pdf3DLightingStyle.Hard;
						return result;
					}
					if (subtype == "/Primary")
					{
						result = Pdf3DLightingStyle.Primary;
						return result;
					}
					if (subtype == "/Blue")
					{
						result = Pdf3DLightingStyle.Blue;
						return result;
					}
					if (subtype == "/Red")
					{
						result = Pdf3DLightingStyle.Red;
						return result;
					}
					if (subtype == "/Cube")
					{
						result = Pdf3DLightingStyle.Cube;
						return result;
					}
					if (subtype == "/CAD")
					{
						result = Pdf3DLightingStyle.CAD;
						return result;
					}
					if (subtype == "/Headlamp")
					{
						result = Pdf3DLightingStyle.Headlamp;
					}
				}
				return result;
			}
			set
			{
				// For example, Headlamp is written as /Headlamp and CAD as /CAD, and the getter
				// matches both.
				this.dictionary[PdfNames.Subtype] = new PdfCosName("/" + value.ToString());
			}
		}
		public Pdf3DLightingScheme()
		{
			this.dictionary = new PdfCosDictionary();
			this.Style = Pdf3DLightingStyle.Artwork;
		}
		internal Pdf3DLightingScheme(PdfCosDictionary dictionary)
		{
			this.dictionary = dictionary;
		}
	}
}
