using System.Collections.Generic;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Reads the image file directories of a TIFF structure (as an Exif block holds one) into
	/// TiffDirectory entries, in the way TiffReader reads them for TIFF images.
	/// </summary>
	internal class TiffDirectoryReader
	{
		private List<TiffDirectory> directories = new List<TiffDirectory>();

		internal TiffDirectoryReader()
		{
		}

		/// <summary>
		/// The directories read, in file order.
		/// </summary>
		internal List<TiffDirectory> UpdateRegistry
		{
			get { return directories; }
		}

		/// <summary>
		/// Reads the TIFF structure that starts at the stream's position; offsets in it count from
		/// baseOffset. checkEntries is handed to each directory.
		/// </summary>
		internal void BuildBuilder(Stream stream, long baseOffset, bool checkEntries, bool allocate)
		{
			BinaryStreamReader reader;
			int first = stream.ReadByte();
			int second = stream.ReadByte();
			if (first == 'I' && second == 'I')
			{
				reader = new LittleEndianReader(stream);
			}
			else if (first == 'M' && second == 'M')
			{
				reader = new BigEndianReader(stream);
			}
			else
			{
				throw new Mivoza.Pdf.Imaging.Tiff.TiffDecodeException("Invalid TIFF marker, unknown byte order");
			}
			int marker = reader.ReadUInt16();
			if (marker != 42)
			{
				throw new Mivoza.Pdf.Imaging.Tiff.TiffDecodeException($"Invalid TIFF marker, expected value 42, actual value: {marker}");
			}
			while (true)
			{
				uint nextOffset = reader.ReadUInt32();
				if (nextOffset == 0 || baseOffset + nextOffset >= stream.Length)
				{
					break;
				}
				stream.Seek(baseOffset + nextOffset, SeekOrigin.Begin);
				int entryCount = (short)reader.ReadUInt16();
				if (entryCount < 0)
				{
					break;
				}
				TiffDirectory directory = new TiffDirectory(reader, !checkEntries);
				directories.Add(directory);
				for (; entryCount > 0; entryCount--)
				{
					TiffIfdEntry entry = ReadEntry(reader, baseOffset);
					if (entry == null)
					{
						break;
					}
					directory.Entries[entry.Tag] = entry;
				}
			}
		}

		/// <summary>
		/// One 12-byte entry: tag, type, count and the value or the offset of the values. A short
		/// single value is read as a short; a rational is read from its offset.
		/// </summary>
		private static TiffIfdEntry ReadEntry(BinaryStreamReader reader, long baseOffset)
		{
			ushort tag = reader.ReadUInt16();
			if (tag == 0)
			{
				return null;
			}
			TiffFieldType type = (TiffFieldType)reader.ReadUInt16();
			int count = (int)reader.ReadUInt32();
			uint value;
			if (type == TiffFieldType.Short && count == 1)
			{
				value = reader.ReadUInt16();
				reader.ReadUInt16();
			}
			else
			{
				value = reader.ReadUInt32();
			}
			TiffIfdEntry entry = new TiffIfdEntry();
			entry.Tag = (TiffTagNumber)tag;
			entry.FieldType = type;
			entry.UnsignedValue = value;
			entry.IntegerValue = count;
			if (type == TiffFieldType.Rational)
			{
				long position = reader.BaseStream.Position;
				reader.BaseStream.Seek(baseOffset + value, SeekOrigin.Begin);
				uint numerator = reader.ReadUInt32();
				uint denominator = reader.ReadUInt32();
				reader.BaseStream.Position = position;
				if (denominator != 0)
				{
					entry.DoubleValue = (double)numerator / denominator;
				}
			}
			return entry;
		}
	}
}
