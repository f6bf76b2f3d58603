using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Render.NetStandard;

namespace Mivoza.Pdf.Rendering
{
	/// <summary>
	/// Font programs that replace fonts a page does not embed. Keys are base font names ("/Arial"),
	/// "/Default" for every font without a mapping, and "name;forcesubstitution" to replace even an
	/// embedded program.
	/// </summary>
	public class PdfFontSubstitution
	{
		Dictionary<string, Stream> _mappings = new Dictionary<string, Stream>();

		/// <summary>
		/// Fonts already loaded from the mappings, by mapping key, so each program is read once.
		/// </summary>
		internal Dictionary<string, PageFont> BuildBuilder = new Dictionary<string, PageFont>();

		/// <summary>
		/// Gets the font name to font program mappings.
		/// </summary>
		public Dictionary<string, Stream> Mappings
		{
			get { return _mappings; }
		}
	}
}
