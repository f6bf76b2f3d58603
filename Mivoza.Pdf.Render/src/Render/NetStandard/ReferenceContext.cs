/*
 * Abstract read-only, seekable stream over a rendering surface. Subclasses supply Read and set
 * length, and Read advances the shared position. Write, WriteByte, SetLength and Flush do nothing,
 * while ReadByte and Peek return -1.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Rendering.RenderingSurfaces;
using System.IO;

namespace Mivoza.Pdf.Render.NetStandard
{
	internal abstract class ReferenceContext : PdfStream
	{
		protected PdfRenderingSurface surface;

		protected long length;
		protected long position;

		internal ReferenceContext(PdfRenderingSurface surface)
		{
			this.surface = surface;
			position = 0;
		}

		public override long Length
		{
			get { return length; }
		}

		public override long Position
		{
			get => position;
			set
			{
				// While length is 0, assignments are ignored; values above length are clamped to
				// length.
				if (length > 0)
				{
					position = (value > length) ? length : value;
				}
			}
		}

		public override bool CanRead => true;

		public override bool CanWrite => false;

		public override bool CanSeek => true;

		public override int ReadByte() 
		{ 
			return -1; 
		}

		public override void Write(byte[] buffer, int offset, int count) 
		{ 
		}

		public override void WriteByte(byte value) 
		{ 
		}

		public override void SetLength(long value)
		{
		}

		public override void Flush()
		{
		}

		/// <summary>
		/// Offsets from End are added, so a negative offset moves back from the end. The
		/// result is always clamped to [0, length].
		/// </summary>
		public override long Seek(long offset, SeekOrigin origin)
		{
			// With length 100, Seek(-10, End) gives 90, and a following Seek(20, Current) is
			// clamped to 100.
			switch (origin)
			{
				case SeekOrigin.Begin:
					position = offset;
					break;

				case SeekOrigin.Current:
					position += offset;
					break;

				case SeekOrigin.End:
					position = length + offset;
					break;
			}

			if (position < 0)
			{
				position = 0;
			}

			if (position > length)
			{
				position = length;
			}

			return position;
		}

		public override int Peek() 
		{ 
			return -1; 
		}
	}
}
