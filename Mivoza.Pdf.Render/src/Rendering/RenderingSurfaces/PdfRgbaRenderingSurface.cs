/*
 * Wraps a packed RGBA surface whose element type is chosen by T: byte uses a
 * PdfRgbaByteRenderingSurface, int uses a PdfRgbaIntRenderingSurface, and any other type throws.
 * The wrapper holds that surface in baseSurface and forwards TestStream, ShowServer and
 * DeployMenuItem to it. It also caches the inner surface's buffer in bitmap for its own row
 * output, and DisconnectServer refreshes that cache after the inner surface resizes.
 * SplitSelection and ReadProcessedImageLine write rows as bytes, reversing each 4-byte group of
 * int pixels.
 */
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Imaging;
using Mivoza.Pdf.JBig2.Segments;
using Mivoza.Pdf.Render.NetStandard;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
	/// <include file="Documentation.xml" path="//Class [@name='PdfRgbaRenderingSurface']/Doc/*" />
	public class PdfRgbaRenderingSurface<T> : PdfRenderingSurface
		where T : struct
	{
		#region Private Fields

		/// <summary>
		/// Cached reference to baseSurface's buffer, a byte[] or an int[] depending on T.
		/// </summary>
		private object bitmap;

		#endregion

		#region Constructors

		/// <include file="Documentation.xml" path="//Constructor [@name='Constructor' and @declaring='Mivoza.Pdf.Rendering.RenderingSurfaces.PdfRgbaRenderingSurface_T']/Doc/*" />
		public PdfRgbaRenderingSurface(int width, int height) : this(0, 0, width, height) { }

		/// <include file="Documentation.xml" path="//Constructor [@name='Constructor' and @declaring='Mivoza.Pdf.Rendering.RenderingSurfaces.PdfRgbaRenderingSurface_T']/Doc/*" />
		public PdfRgbaRenderingSurface() : this(0, 0, 0, 0) { }

		/// <summary>
		/// A null bitmap is passed on; the byte branch never uses the bitmap argument.
		/// </summary>
		internal PdfRgbaRenderingSurface(int x, int y, int width, int height)
			: this(null, x, y, width, height)
		{ }

		[EditorBrowsable(EditorBrowsableState.Never)]
		internal PdfRgbaRenderingSurface(T[] bitmap, int x, int y, int width, int height)
		{
			this.hasAlphaChannel = true;

			if (typeof(T) == typeof(byte))
			{
				// For byte a new inner surface is always allocated, while for int the supplied
				// array goes to the inner surface.
				this.baseSurface = new PdfRgbaByteRenderingSurface(x, y, width, height);
				this.bitmap = (this.baseSurface as PdfRgbaByteRenderingSurface).Bitmap;
			}
			else if (typeof(T) == typeof(int))
			{
				int[] intBitmap = bitmap as int[];
				this.baseSurface = new PdfRgbaIntRenderingSurface(intBitmap, x, y, width, height);
				this.bitmap = (this.baseSurface as PdfRgbaIntRenderingSurface).Bitmap;
			}
			else
				throw new ArgumentOutOfRangeException("Surface type can be only byte or int");

			// The surface type and channel count come from the inner surface, and the size is
			// stored here as well.
			this.type = this.baseSurface.Type;
			this.channelCount = this.baseSurface.SortPciture;
			this.parentColor = width;
			this.nodePosition = height;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets bitmap buffer.
		/// </summary>
		/// <returns>Bitmap buffer.</returns>
		public T[] Bitmap
		{
			get { return (this.bitmap as T[]); }
		}

		#endregion

		#region Internal Properties

		internal override bool TestStream
		{
			get
			{
				return this.baseSurface.TestStream;
			}
			set
			{
				this.baseSurface.TestStream = value;
			}
		}

		#endregion

		#region Internal Methods

		internal override void DisconnectServer(int x, int y, int width, int height)
		{
			this.parentColor = width;
			this.nodePosition = height;

			// The inner surface may replace its buffer, so the cached bitmap is read again right
			// after.
			this.baseSurface.DisconnectServer(x, y, width, height);

			if (typeof(T) == typeof(byte))
			{
				this.bitmap = (this.baseSurface as PdfRgbaByteRenderingSurface).Bitmap;
			}
			else if (typeof(T) == typeof(int))
			{
				this.bitmap = (this.baseSurface as PdfRgbaIntRenderingSurface).Bitmap;
			}
		}

		internal override MenuTree DeployMenuItem()
		{
			return this.baseSurface.DeployMenuItem();
		}

		internal override bool ShowServer(int width, int height)
		{
			return this.baseSurface.ShowServer(width, height);
		}

		internal override void SplitSelection(Stream stream, int[] offsets, int[] lengths)
		{
			int scanLineWidth = this.Bounds.Width;
			int scanLineHeight = this.Bounds.Height;

			int bytesCountInLine = scanLineWidth * 4;

			byte[] strip;

			if (typeof(T) == typeof(byte))
			{
				strip = this.Bitmap as byte[];
				// Byte data is written in one call: Bounds.Width * 4 * Bounds.Height bytes from
				// the start.
				stream.Write(strip, 0, bytesCountInLine * scanLineHeight);
			}
			else
			{
				byte temp;
				byte[] scanLine = new byte[bytesCountInLine];
				int[] intStrip = this.Bitmap as int[];
				for (int j = 0; j < scanLineHeight; j++)
				{
					// Buffer.BlockCopy counts offsets in bytes, so row j starts at byte j *
					// bytesCountInLine of the int array.
					Buffer.BlockCopy(intStrip, j * bytesCountInLine, scanLine, 0, bytesCountInLine);
					for (int i = 0; i < scanLine.Length; i += 4)
					{
						// Swapping byte 0 with 3 and byte 1 with 2 reverses each group. On a
						// little-endian machine an int 0x11223344 is stored as 44,33,22,11 and is
						// written as 11,22,33,44.
						temp = scanLine[i + 3];
						scanLine[i + 3] = scanLine[i];
						scanLine[i] = temp;

						temp = scanLine[i + 1];
						scanLine[i + 1] = scanLine[i + 2];
						scanLine[i + 2] = temp;
					}
					stream.Write(scanLine, 0, bytesCountInLine);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void ReadProcessedImageLine(int y, byte[] buffer, int offset, int count)
		{
			int lineWidth = this.Bounds.Width * 4;

			if (typeof(T) == typeof(byte))
			{
				// Row y starts at byte y * lineWidth, and buffer needs lineWidth bytes free from
				// offset.
				Buffer.BlockCopy(this.Bitmap as byte[], y * lineWidth, buffer, offset, lineWidth);
			}
			else
			{
				Buffer.BlockCopy(this.Bitmap as int[], y * lineWidth, buffer, offset, lineWidth);
				byte temp;
				// Applies the same group reversal as SplitSelection, but in place in the caller's
				// buffer.
				for (int i = offset; i < lineWidth + offset; i += 4)
				{
					temp = buffer[i + 3];
					buffer[i + 3] = buffer[i];
					buffer[i] = temp;
					temp = buffer[i + 1];
					buffer[i + 1] = buffer[i + 2];
					buffer[i + 2] = temp;
				}
			}
		}
		#endregion
	}
}
