/*
 * Holds a 32-bit-per-pixel image as an array of row strips, either four bytes per pixel when T is
 * byte or one packed int per pixel for any other T. The constructor picks the span renderer,
 * surface type and pixelSize from T before DisconnectServer sets up storage, and most methods
 * branch on T the same way. ChangePlugin rotates stored byte pixels by one position and, when
 * TestStream is set, blends partly transparent pixels onto white. For byte pixels, SplitSelection
 * and ReadProcessedImageLine rotate a copy back the other way as rows go out.
 * CreateCompatibleSurface and ConvertToSoftMask build new surfaces from the strips.
 */
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.JBig2.Segments;
using Mivoza.Pdf.Render.NetStandard;
using System;
using System.Runtime.CompilerServices;
using System.IO;
using System.ComponentModel;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
	/// <include file="Documentation.xml" path="//Class [@name='PdfArgbStripRenderingSurface']/Doc/*" />
	public class PdfArgbStripRenderingSurface<T> : PdfStripRenderingSurface<T> where T : struct
	{
		#region Constructors

		/// <include file="Documentation.xml" path="//Constructor [@name='Constructor' and @declaring='Mivoza.Pdf.Rendering.RenderingSurfaces.PdfArgbStripRenderingSurface_T']/Doc/*" />
		public PdfArgbStripRenderingSurface(int width, int height) : this(0, 0, width, height) { }

		/// <include file="Documentation.xml" path="//Constructor [@name='Constructor' and @declaring='Mivoza.Pdf.Rendering.RenderingSurfaces.PdfArgbStripRenderingSurface_T']/Doc/*" />
		public PdfArgbStripRenderingSurface() : this(0, 0, 0, 0) { }

		/// <summary>
		/// A null bitmap makes the main constructor allocate storage through DisconnectServer.
		/// </summary>
		internal PdfArgbStripRenderingSurface(int x, int y, int width, int height) : this(null, x, y, width, height) { }

		[EditorBrowsable(EditorBrowsableState.Never)]
		internal PdfArgbStripRenderingSurface(T[][] bitmap, int x, int y, int width, int height) : base(bitmap, x, y, width, height)
		{
			// Only byte selects the four-elements-per-pixel layout; any other T takes the
			// packed-int branch, where pixelSize 1 means one array element per pixel.
			if (typeof(T) == typeof(byte))
			{
				this.categoryDisposed = new RgbaStripSpanRenderer(this as PdfStripRenderingSurface<byte>);
				this.type = PdfRenderingSurfaceType.ArgbByte;
				this.pixelSize = 4;
			}
			else
			{
				categoryDisposed = new IntStripSpanRenderer(this as PdfStripRenderingSurface<int>);
				this.type = PdfRenderingSurfaceType.ArgbInt;
				this.pixelSize = 1;
			}
			// Storage is set up only when no bitmap is handed in, and only after pixelSize and the
			// renderer have been set.
			if (bitmap == null)
				this.DisconnectServer(x, y, width, height);
			this.hasAlphaChannel = true;
			this.channelCount = 4;
		}
		#endregion

		#region Internal Methods
		internal override void DisconnectServer(int x, int y, int width, int height)
		{
			base.DisconnectServer(x, y, width, height);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void Clear(byte r, byte g, byte b, byte a)
		{
			if (typeof(T) == typeof(byte))
			{
				byte[][] strips = this.Bitmap as byte[][];

				int stripLength;
				byte[] line;
				int i, j;
				for (j = 0; j < strips.Length; j++)
				{
					line = strips[j];
					stripLength = line.Length;
					// Writes r, g, b, a in that order into each 4-byte group, so each strip's
					// length has to be a multiple of 4 or the last group indexes past the end.
					for (i = 0; i < stripLength; i += 4)
					{
						line[i] = r;
						line[i + 1] = g;
						line[i + 2] = b;
						line[i + 3] = a;
					}
				}
			}
			else
			{
				int[][] strips = this.Bitmap as int[][];
				// Packs alpha into the top byte: a=255, r=0x10, g=0x20, b=0x30 gives 0xFF102030. A
				// byte shifted by 24 can set the sign bit, which int storage accepts.
				int argb = (a << 24) + (r << 16) + (g << 8) + (b);

				int strLength;
				int[] line;
				int i, j;
				for (j = 0; j < strips.Length; j++)
				{
					line = strips[j];
					strLength = line.Length;
					for (i = 0; i < strLength; i++)
					{
						line[i] = argb;
					}
				}
			}
		}

		internal override void ChangePlugin()
		{
			byte temp;
			int i;

			if (typeof(T) == typeof(byte))
			{
				byte[][] strips = this.Bitmap as byte[][];

				byte[] line;
				int j;
				for (j = 0; j < strips.Length; j++)
				{
					line = strips[j];
					// Rotates each 4-byte group right by one, so [p0,p1,p2,p3] becomes
					// [p3,p0,p1,p2] and the byte that Clear writes fourth moves to the front.
					for (i = 0; i < line.Length; i += 4)
					{
						temp = line[i + 3];
						line[i + 3] = line[i + 2];
						line[i + 2] = line[i + 1];
						line[i + 1] = line[i];
						line[i] = temp;
					}
				}
				// With TestStream set, each pixel whose leading byte is below 255 is blended onto
				// white, using that byte as the weight; pixels at 255 are left alone.
				if (this.TestStream)
				{
					byte r, g, b, a;
					int k;
					for (j = 0; j < strips.Length; j++)
					{
						line = strips[j];
						for (i = 0; i < line.Length; i += 4)
						{
							b = line[i];
							if (b < 255)
							{
								if (b == 0)
								{
									line[i] = line[i + 1] = line[i + 2] = line[i + 3] = 255;
								}
								else
								{
									g = line[i + 1];
									r = line[i + 2];
									a = line[i + 3];

									// Each channel becomes (w*c + (256-w)*255) >> 8. With w=128,
									// c=0 gives 32640>>8 = 127 and c=255 gives 65280>>8 = 255; the
									// weight byte is then set to 255.
									k = (0x100 - b) * 0xFF;
									g = (byte)((b * g + k) >> 8);
									r = (byte)((b * r + k) >> 8);
									a = (byte)((b * a + k) >> 8);

									line[i] = 255;
									line[i + 1] = g;
									line[i + 2] = r;
									line[i + 3] = a;
								}
							}
						}
					}
					return;
				}
			}
			else if (this.TestStream)
			{
				int[][] strips = this.Bitmap as int[][];

				byte r, g, b, a;
				int k;
				int[] line;
				for (int j = 0; j < strips.Length; j++)
				{
					line = strips[j];
					for (i = 0; i < line.Length; i++)
					{
						// The top byte is the weight; the byte cast keeps only the low 8 bits, so
						// the sign extension of >> 24 has no effect.
						a = (byte)(line[i] >> 24);

						if (a < 255)
						{
							if (a == 0)
							{
								// Fully transparent pixels become opaque white, as in the byte path.
								line[i] = unchecked((int)0xFFFFFFFF);
							}
							else
							{
								b = (byte)(line[i] >> 16);
								g = (byte)(line[i] >> 8);
								r = (byte)(line[i]);

								// Same blend as the byte path, applied to the three low bytes; the
								// result is repacked with the top byte forced to 0xFF.
								k = (0x100 - a) * 0xFF;
								b = (byte)((a * b + k) >> 8);
								g = (byte)((a * g + k) >> 8);
								r = (byte)((a * r + k) >> 8);

								line[i] = unchecked((int)0xFF000000) + (b << 16) + (g << 8) + (r);
							}
						}
					}
				}
			}
		}

		internal override bool ShowServer(int width, int height)
		{
			// There must be at least height strips, and only the first strip's length is checked
			// against width * pixelSize. For example, width 100 needs 400 bytes or 100 ints.
			T[][] bitmap = this.Bitmap;
			T[] line;

			if (bitmap.Length < height) return false;

			line = bitmap[0];

			return (line.Length >= width * this.pixelSize);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
		{
			// The new surface gets its own storage through the null-bitmap constructor.
			var surface = new PdfArgbStripRenderingSurface<T>(x, y, width, height);

			if (copyData)
			{
				if (typeof(T) == typeof(byte))
				{
					var bitmap = this.Bitmap as byte[][];
					var surfaceBitmap = surface.Bitmap as byte[][];
					for (var row = 0; row < height; ++row)
					{
						// x and y share the coordinate space of Bounds. With Bounds at (10,20),
						// x=15, y=25 and width=3, row 0 copies 12 bytes from strip 5 starting at
						// byte 20. The region must lie inside this surface or Array.Copy throws.
						Array.Copy(bitmap[(y - Bounds.Y1 + row)], (x - Bounds.X1) * 4, surfaceBitmap[row], 0, width * 4);
					}
				}
				else
				{
					var bitmap = this.Bitmap as int[][];
					var surfaceBitmap = surface.Bitmap as int[][];
					for (var row = 0; row < height; ++row)
					{
						Array.Copy(bitmap[(y - Bounds.Y1 + row)], (x - Bounds.X1), surfaceBitmap[row], 0, width);
					}
				}
			}
			return surface;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override IMaskRenderingSurface ConvertToSoftMask(bool luminosity)
		{
			// Only packed-int surfaces convert; byte surfaces throw NotSupportedException.
			if (typeof(T) == typeof(int))
			{
				PdfGray8StripRenderingSurface rs = new PdfGray8StripRenderingSurface(X, Y, Width, Height);

				// nodePosition serves as the row count and parentColor as the pixels per row, with
				// one input int and one output byte per pixel.
				var stripsCount = this.nodePosition;
				var bytesPerStrip = this.parentColor;

				byte[][] otputStrips = rs.Bitmap;

				int[][] inputStrips = this.Bitmap as int[][];

				if (luminosity)
				{
					for (int j = 0; j < stripsCount; j++)
					{
						for (int i = 0; i < bytesPerStrip; i++)
						{
							// Luminosity here is the plain mean of the three low bytes: 0x00306090
							// gives (48 + 96 + 144) / 3 = 96.
							otputStrips[j][i] = (byte)(((inputStrips[j][i] >> 16 & 0xFF) + (inputStrips[j][i] >> 8 & 0xFF) + (inputStrips[j][i] & 0xFF)) / 3);
						}
					}
				}
				else
				{
					for (int j = 0; j < stripsCount; j++)
					{
						for (int i = 0; i < bytesPerStrip; i++)
						{
							// Otherwise the mask is the top byte of each pixel.
							otputStrips[j][i] = (byte)(inputStrips[j][i] >> 24 & 0xFF);
						}
					}
				}
				return rs;
			}
			else
				throw new NotSupportedException();
		}

		internal override void SplitSelection(Stream stream, int[] offsets, int[] lengths)
		{
			// Each row written is parentColor pixels of 4 bytes. scanLine is reused for every row,
			// so the strips themselves are not changed.
			int bytesCountPerLine = this.parentColor * 4;

			byte temp;
			byte[] scanLine = new byte[bytesCountPerLine];

			if (typeof(T) == typeof(byte))
			{
				byte[][] strips = this.Bitmap as byte[][];

				for (int i = 0; i < nodePosition; i++)
				{
					Buffer.BlockCopy(strips[i], 0, scanLine, 0, bytesCountPerLine);

					// Rotates each group left by one, [p0,p1,p2,p3] to [p1,p2,p3,p0], which undoes
					// the rotation ChangePlugin applies.
					for (int j = 0; j < scanLine.Length; j += 4)
					{
						temp = scanLine[j];
						scanLine[j] = scanLine[j + 1];
						scanLine[j + 1] = scanLine[j + 2];
						scanLine[j + 2] = scanLine[j + 3];
						scanLine[j + 3] = temp;
					}
					// The position is cast to int, so offsets past 2 GB would overflow. offsets
					// and lengths each need at least nodePosition entries.
					offsets[i] = (int)stream.Position;
					stream.Write(scanLine, 0, bytesCountPerLine);
					lengths[i] = bytesCountPerLine;
				}
			}
			else
			{
				int[][] strips = this.Bitmap as int[][];

				for (int i = 0; i < nodePosition; i++)
				{
					// Buffer.BlockCopy copies the ints' raw memory. On a little-endian machine a
					// value with bytes w,x,y,z from high to low is stored as z,y,x,w, and swapping
					// positions 0 and 2 yields x,y,z,w.
					Buffer.BlockCopy(strips[i], 0, scanLine, 0, bytesCountPerLine);

					for (int j = 0; j < scanLine.Length; j += 4)
					{
						temp = scanLine[j + 2];
						scanLine[j + 2] = scanLine[j];
						scanLine[j] = temp;
					}
					offsets[i] = (int)stream.Position;
					stream.Write(scanLine, 0, bytesCountPerLine);
					lengths[i] = bytesCountPerLine;
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void ReadProcessedImageLine(int y, byte[] buffer, int offset, int count)
		{
			// Gives the same row bytes as SplitSelection, but the width comes from Bounds.Width. y
			// indexes strips from 0, and buffer needs lineWidth bytes free from offset.
			int lineWidth = this.Bounds.Width * 4;

			byte temp;
			if (typeof(T) == typeof(byte))
			{
				Buffer.BlockCopy((Bitmap as byte[][])[y], 0, buffer, offset, lineWidth);
				for (int i = offset; i < lineWidth + offset; i += 4)
				{
					temp = buffer[i];
					buffer[i] = buffer[i + 1];
					buffer[i + 1] = buffer[i + 2];
					buffer[i + 2] = buffer[i + 3];
					buffer[i + 3] = temp;
				}
			}
			else
			{
				Buffer.BlockCopy((Bitmap as int[][])[y], 0, buffer, offset, lineWidth);
				for (int i = offset; i < lineWidth + offset; i += 4)
				{
					temp = buffer[i + 2];
					buffer[i + 2] = buffer[i];
					buffer[i] = temp;
				}
			}
		}
		#endregion

	}
}
