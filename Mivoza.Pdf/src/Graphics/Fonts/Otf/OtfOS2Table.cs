using System.ComponentModel;
using System.IO;

namespace Mivoza.Pdf.Graphics.Fonts.Otf
{
	/// <summary>
	/// Reader of the 'OS/2' table: the typographic and Windows vertical metrics and, from version
	/// 2 on, the cap height.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class OtfOS2Table : OtfTable
	{
		internal OtfOS2Table()
		{
			this.tag = 1330851634U;
		}

		/// <summary>
		/// The cap height (sCapHeight). Tables older than version 2 do not carry it, so the
		/// typographic ascender stands in for it.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public short SelectMemory
		{
			get
			{
				return this.version >= 2 ? this.capHeight : this.typoAscender;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public short STypoAscender
		{
			get
			{
				return this.typoAscender;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public short STypoDescender
		{
			get
			{
				return this.typoDescender;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public short STypoLineGap
		{
			get
			{
				return this.typoLineGap;
			}
		}

		/// <summary>
		/// The typographic line gap, the leading written into a font descriptor.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public short TypoLeading
		{
			get
			{
				return this.typoLineGap;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public ushort UsWinAscent
		{
			get
			{
				return this.winAscent;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public ushort UsWinDescent
		{
			get
			{
				return this.winDescent;
			}
		}

		internal static OtfOS2Table ListWindow(Stream stream, uint length)
		{
			long position = stream.Position;
			OtfOS2Table table = new OtfOS2Table();
			if (length > 0U)
			{
				table.IsValid = (position + (long)((ulong)length) <= stream.Length);
			}
			table.version = OtfTable.DisposeBitmap(stream, ref table.isValid);
			// xAvgCharWidth through achVendID and the three selection/index fields: 68 bytes
			// before sTypoAscender.
			stream.Seek(position + 68, SeekOrigin.Begin);
			table.typoAscender = OtfTable.DisposeBookmark(stream, ref table.isValid);
			table.typoDescender = OtfTable.DisposeBookmark(stream, ref table.isValid);
			table.typoLineGap = OtfTable.DisposeBookmark(stream, ref table.isValid);
			table.winAscent = OtfTable.DisposeBitmap(stream, ref table.isValid);
			table.winDescent = OtfTable.DisposeBitmap(stream, ref table.isValid);
			if (table.version >= 2 && length >= 90U)
			{
				// ulCodePageRange1 and 2, then sxHeight, then sCapHeight.
				stream.Seek(position + 88, SeekOrigin.Begin);
				table.capHeight = OtfTable.DisposeBookmark(stream, ref table.isValid);
			}
			return table;
		}

		private ushort version;

		private short typoAscender;

		private short typoDescender;

		private short typoLineGap;

		private ushort winAscent;

		private ushort winDescent;

		private short capHeight;
	}
}
