using System;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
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
			PfmHeader header = this.ReadHeader(reader);
			PfmExtendedMetrics extendedMetrics = this.ReadExtendedMetrics(reader, (long)header.extMetricsOffset);
			string faceName = this.ReadFaceName(reader, (long)header.driverInfo);
			if (faceName == "")
			{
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
			activatorDictionary.FontBBox = new double[]
			{
				activatorDictionary.IsFixedPitch ? -20.0 : -100.0,
				-(extendedMetrics.minorVersion + 5),
				header.maxWidth + 10,
				header.ascent + 5
			};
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
			activatorDictionary.AvgWidth = spaceWidth;
			return activatorDictionary;
		}

		private PfmHeader ReadHeader(BinaryStreamReader reader)
		{
			return new PfmHeader
			{
				version = reader.SearchPlugin(),
				size = reader.UpdateAspect(),
				copyright = reader.SplitControl(60),
				type = reader.SearchPlugin(),
				points = reader.SearchPlugin(),
				vertRes = reader.SearchPlugin(),
				horizRes = reader.SearchPlugin(),
				ascent = reader.SearchPlugin(),
				internalLeading = reader.SearchPlugin(),
				externalLeading = reader.SearchPlugin(),
				italic = (byte)reader.CopyStream(),
				underline = (byte)reader.CopyStream(),
				strikeOut = (byte)reader.CopyStream(),
				weight = reader.SearchPlugin(),
				charSet = (byte)reader.CopyStream(),
				pixWidth = reader.SearchPlugin(),
				pixHeight = reader.SearchPlugin(),
				pitchAndFamily = (byte)reader.CopyStream(),
				avgWidth = reader.SearchPlugin(),
				maxWidth = reader.SearchPlugin(),
				firstChar = (byte)reader.CopyStream(),
				lastChar = (byte)reader.CopyStream(),
				defaultChar = (byte)reader.CopyStream(),
				breakChar = (byte)reader.CopyStream(),
				widthBytes = reader.SearchPlugin(),
				device = reader.UpdateAspect(),
				face = reader.UpdateAspect(),
				bitsPointer = reader.UpdateAspect(),
				bitsOffset = reader.UpdateAspect(),
				sizeFields = reader.SearchPlugin(),
				extMetricsOffset = reader.UpdateAspect(),
				extentTable = reader.UpdateAspect(),
				originTable = reader.UpdateAspect(),
				pairKernTable = reader.UpdateAspect(),
				trackKernTable = reader.UpdateAspect(),
				driverInfo = reader.UpdateAspect()
			};
		}

		private PfmExtendedMetrics ReadExtendedMetrics(BinaryStreamReader reader, long offset)
		{
			reader.CopyAction.Seek(offset, SeekOrigin.Begin);
			return new PfmExtendedMetrics
			{
				numTables = reader.SearchPlugin(),
				searchVal = reader.SplitControl(12),
				entrySelector = reader.SearchPlugin(),
				rangeShift = reader.SearchPlugin(),
				majorVersion = reader.SearchPlugin(),
				minorVersion = reader.SearchPlugin(),
				ascender = reader.BuildBuilder(),
				descender = reader.BuildBuilder(),
				linegap = reader.BuildBuilder(),
				advanceWidthMax = reader.BuildBuilder(),
				minLeftSideBearing = reader.BuildBuilder(),
				minRightSideBearing = reader.BuildBuilder(),
				xMaxExtent = reader.BuildBuilder()
			};
		}

		private string ReadFaceName(BinaryStreamReader reader, long offset)
		{
			reader.CopyAction.Seek(offset, SeekOrigin.Begin);
			byte[] buffer = reader.SplitControl(256);
			int length = 0;
			while (length < 256 && buffer[length] != 0)
			{
				length++;
			}
			return WinAnsiEncoding.DeployMenuItem.DisconnectServer(buffer, 0, length);
		}

		private int[] ReadWidths(BinaryStreamReader reader, long offset, byte firstChar, byte lastChar)
		{
			int[] widths = new int[lastChar - firstChar + 1];
			reader.CopyAction.Seek(offset, SeekOrigin.Begin);
			for (int i = 0; i < widths.Length; i++)
			{
				widths[i] = reader.SearchPlugin();
			}
			return widths;
		}
	}
}
