/*
 * Reads a GIF stream into a list of GifImageFrame objects. Decode checks the signature, reads the
 * screen descriptor and the optional global color table, then reads blocks until the end marker or
 * the end of the stream. A transparency index read from an extension block applies only to the
 * next image block and is cleared after it. CopyAction returns the same list that Decode fills.
 * The list is never cleared, so a second Decode call adds to the frames already there.
 */
using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Imaging.Gif;

public class GifDecoder
{
	private byte[] buffer;

	private LittleEndianReader reader;

	private int screenWidth;

	private int screenHeight;

	private byte[] globalColorTable;

	private byte colorResolution;

	private List<GifImageFrame> images;

	internal List<GifImageFrame> CopyAction => images;

	public GifDecoder()
	{
		buffer = new byte[1024];
		images = new List<GifImageFrame>();
	}

	public void Decode(Stream input)
	{
		reader = new LittleEndianReader(input);
		if (!SplitControl(input))
		{
			throw new GifDecodeException("Invalif GIF signature");
		}
		ReadScreenDescriptor(reader);
		// ReadScreenDescriptor has already sized the table, so a short read here means the data is
		// truncated.
		if (globalColorTable != null && input.Read(globalColorTable, 0, globalColorTable.Length) != globalColorTable.Length)
		{
			throw new GifDecodeException("Invalid Global Color Table.");
		}
		// -1 means no transparent color. An extension block sets this value and the next frame
		// uses it.
		int transparentIndex = -1;
		bool readBlocks = true;
		while (readBlocks)
		{
			int blockType = input.ReadByte();
			switch (blockType)
			{
			case 44:
			{
				GifImageFrame imageSite = new GifImageFrame(colorResolution, transparentIndex, globalColorTable);
				// When a frame fails to read, it is dropped and decoding stops.
				if (imageSite.Read(input))
				{
					images.Add(imageSite);
				}
				else
				{
					readBlocks = false;
				}
				transparentIndex = -1;
				break;
			}
			case 33:
			{
				blockType = input.ReadByte();
				// This extension is read field by field: block size, packed flags, two delay
				// bytes, transparency index and terminator. Bit 0 of the packed flags says whether
				// the index is valid.
				if (blockType == 249)
				{
					input.ReadByte();
					int packedFields = input.ReadByte();
					int delayLow = input.ReadByte();
					input.ReadByte();
					transparentIndex = input.ReadByte();
					if ((packedFields & 1) != 1)
					{
						transparentIndex = -1;
					}
					int terminator = input.ReadByte();
				}
				else if (blockType == 1)
				{
					transparentIndex = -1;
				}
				// Every other extension is skipped by its sub-blocks. The branch above has already
				// read its own terminator.
				if (blockType != 249)
				{
					SkipSubBlocks(input);
				}
				break;
			}
			// ReadByte returns -1 at the end of the stream. Any unmatched block type is ignored,
			// and the loop reads the next byte.
			case -1:
			case 59:
				readBlocks = false;
				break;
			}
		}
	}

	/// <summary>
	/// Each sub-block starts with a size byte. A zero size ends the list, and the end of the stream
	/// stops skipping early.
	/// </summary>
	private static void SkipSubBlocks(Stream input)
	{
		int size;
		while ((size = input.ReadByte()) > 0)
		{
			for (int i = 0; i < size; i++)
			{
				if (input.ReadByte() < 0)
				{
					return;
				}
			}
		}
	}

	/// <summary>
	/// Checks the six-byte header. The first four bytes must match. If the fifth is 55 the header
	/// is accepted at once; if it is 57, the sixth byte must also be 97.
	/// </summary>
	internal static bool SplitControl(Stream input)
	{
		byte[] signature = new byte[6];
		input.Read(signature, 0, 6);
		if (signature[0] == 71 && signature[1] == 73 && signature[2] == 70 && signature[3] == 56)
		{
			if (signature[4] != 55)
			{
				if (signature[4] == 57)
				{
					return signature[5] == 97;
				}
				return false;
			}
			return true;
		}
		return false;
	}

	private void ReadScreenDescriptor(LittleEndianReader source)
	{
		screenWidth = source.ReadUInt16();
		screenHeight = source.ReadUInt16();
		byte flags = (byte)source.ReadByte();
		bool hasGlobalColorTable = (flags & 0x80) == 128;
		// + binds tighter than <<. For example, low bits 7 give 1 << 8 = 256 colors, which is a
		// 768-byte table.
		int colorCount = 1 << (flags & 7) + 1;
		if (hasGlobalColorTable)
		{
			globalColorTable = new byte[3 * colorCount];
		}
		// Bits 4 to 6 plus one; the result is passed to every frame.
		colorResolution = (byte)(((flags >> 4) & 7) + 1);
		int backgroundColorIndex = source.ReadByte();
		int pixelAspectRatio = source.ReadByte();
	}
}
