using System;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Builds Type1FontMetrics from a PFM stream. fileName is used only to derive a face name when
	/// the stream has none.
	/// </summary>
	class PfmReader
	{
		protected string fileName;

		internal PfmReader(string fileName)
		{
			this.fileName = fileName;
		}

		internal Type1FontMetrics UpdateRegistry(Stream stream)
		{
			LittleEndianReader reader = new LittleEndianReader(stream);
			// The header is read from the current position, but the tables are found by seeking
			// from the stream start, so the stream must begin at the header.
			PfmHeader header = this.ReadHeader(reader);
			PfmExtendedMetrics extendedMetrics = this.ReadExtendedMetrics(reader, (long)header.extMetricsOffset);
			string faceName = this.ReadFaceName(reader, (long)header.driverInfo);
			if (faceName == "")
			{
				// Example: "fonts\\Sample.pfm" gives "Sample". With no backslash the name starts
				// at 0, and with no dot it runs to the end.
				int start = this.fileName.LastIndexOf("\\");
				start = ((start == -1) ? 0 : (start + 1));
				int end = this.fileName.LastIndexOf(".");
				end = ((end == -1) ? this.fileName.Length : end);
				faceName = this.fileName.Substring(start, end - start);
			}
			int[] widths = this.ReadWidths(reader, (long)header.extentTable, header.firstChar, header.lastChar);
			Type1FontMetrics activatorDictionary = new Type1FontMetrics();
			activatorDictionary.FontName = faceName;
			bool fixedPitch = (header.pitchAndFamily & 1) == 1 || header.avgWidth == header.maxWidth;
			activatorDictionary.IsFixedPitch = fixedPitch;
			activatorDictionary.Ascender = header.ascent;
			activatorDictionary.CapHeight = extendedMetrics.entrySelector;
			activatorDictionary.Descender = extendedMetrics.minorVersion;
			// Example: fixed pitch, minorVersion 200, maxWidth 600 and ascent 700 give [-20, -205,
			// 610, 705].
			activatorDictionary.FontBBox = new double[]
			{
				activatorDictionary.IsFixedPitch ? -20.0 : -100.0,
				-(extendedMetrics.minorVersion + 5),
				header.maxWidth + 10,
				header.ascent + 5
			};
			// A signed value of -120 gives -12.0.
			activatorDictionary.ItalicAngle = (double)(extendedMetrics.ascender / 10f);
			activatorDictionary.StdVW = 80.0;
			activatorDictionary.XHeight = extendedMetrics.rangeShift;
			activatorDictionary.FirstChar = header.firstChar;
			activatorDictionary.LastChar = header.lastChar;
			double spaceWidth = 0.0;
			for (int i = header.firstChar; i <= header.lastChar; i++)
			{
				activatorDictionary.WidthsCache[i] = (double)widths[i - header.firstChar];
				if (i == 32)
				{
					spaceWidth = widths[i - header.firstChar];
				}
			}
			// Taken from character 32 alone; it stays 0 when 32 lies outside firstChar..lastChar.
			activatorDictionary.AvgWidth = spaceWidth;
			return activatorDictionary;
		}

		private PfmHeader ReadHeader(BinaryStreamReader reader)
		{
			// Initializers run top to bottom, so the field order here is the read order. The
			// header spans 143 bytes.
			return new PfmHeader
			{
				version = reader.ReadUInt16(),
				size = reader.ReadUInt32(),
				copyright = reader.ReadBytes(60),
				type = reader.ReadUInt16(),
				points = reader.ReadUInt16(),
				vertRes = reader.ReadUInt16(),
				horizRes = reader.ReadUInt16(),
				ascent = reader.ReadUInt16(),
				internalLeading = reader.ReadUInt16(),
				externalLeading = reader.ReadUInt16(),
				italic = (byte)reader.ReadByte(),
				underline = (byte)reader.ReadByte(),
				strikeOut = (byte)reader.ReadByte(),
				weight = reader.ReadUInt16(),
				charSet = (byte)reader.ReadByte(),
				pixWidth = reader.ReadUInt16(),
				pixHeight = reader.ReadUInt16(),
				pitchAndFamily = (byte)reader.ReadByte(),
				avgWidth = reader.ReadUInt16(),
				maxWidth = reader.ReadUInt16(),
				firstChar = (byte)reader.ReadByte(),
				lastChar = (byte)reader.ReadByte(),
				defaultChar = (byte)reader.ReadByte(),
				breakChar = (byte)reader.ReadByte(),
				widthBytes = reader.ReadUInt16(),
				device = reader.ReadUInt32(),
				face = reader.ReadUInt32(),
				bitsPointer = reader.ReadUInt32(),
				bitsOffset = reader.ReadUInt32(),
				sizeFields = reader.ReadUInt16(),
				extMetricsOffset = reader.ReadUInt32(),
				extentTable = reader.ReadUInt32(),
				originTable = reader.ReadUInt32(),
				pairKernTable = reader.ReadUInt32(),
				trackKernTable = reader.ReadUInt32(),
				driverInfo = reader.ReadUInt32()
			};
		}

		private PfmExtendedMetrics ReadExtendedMetrics(BinaryStreamReader reader, long offset)
		{
			reader.BaseStream.Seek(offset, SeekOrigin.Begin);
			return new PfmExtendedMetrics
			{
				numTables = reader.ReadUInt16(),
				searchVal = reader.ReadBytes(12),
				entrySelector = reader.ReadUInt16(),
				rangeShift = reader.ReadUInt16(),
				majorVersion = reader.ReadUInt16(),
				minorVersion = reader.ReadUInt16(),
				ascender = reader.ReadInt16(),
				descender = reader.ReadInt16(),
				linegap = reader.ReadInt16(),
				advanceWidthMax = reader.ReadInt16(),
				minLeftSideBearing = reader.ReadInt16(),
				minRightSideBearing = reader.ReadInt16(),
				xMaxExtent = reader.ReadInt16()
			};
		}

		private string ReadFaceName(BinaryStreamReader reader, long offset)
		{
			reader.BaseStream.Seek(offset, SeekOrigin.Begin);
			byte[] buffer = reader.ReadBytes(256);
			int length = 0;
			// The name ends at the first zero byte, or after 256 bytes if none is found.
			while (length < 256 && buffer[length] != 0)
			{
				length++;
			}
			return WinAnsiEncoding.DeployMenuItem.DisconnectServer(buffer, 0, length);
		}

		private int[] ReadWidths(BinaryStreamReader reader, long offset, byte firstChar, byte lastChar)
		{
			// One 16-bit width per code from firstChar to lastChar inclusive; for example, 32..255
			// gives 224 entries.
			int[] widths = new int[lastChar - firstChar + 1];
			reader.BaseStream.Seek(offset, SeekOrigin.Begin);
			for (int i = 0; i < widths.Length; i++)
			{
				widths[i] = reader.ReadUInt16();
			}
			return widths;
		}
	}
}
