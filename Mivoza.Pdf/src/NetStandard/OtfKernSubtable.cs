using System.Collections.Generic;
using Mivoza.Pdf.Graphics.Fonts.Otf;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// One kerning sub-table mapping a glyph pair key to a kerning value scaled to 1000 units.
	/// </summary>
	internal class OtfKernSubtable : OtfTable
	{
		internal OtfKernSubtable()
		{
			this.timerToken = new Dictionary<uint, short>();
		}

		internal bool JoinEditor
		{
			get
			{
				return this.activeHandler;
			}
		}

		internal Dictionary<uint, short> KerningPairs
		{
			get
			{
				return this.timerToken;
			}
			set
			{
				this.timerToken = value;
			}
		}

		internal static OtfKernSubtable ListWindow(Stream lastVariable, uint valuesPosition, ushort variableCache)
		{
			long position = lastVariable.Position;
			OtfKernSubtable windowConverter = new OtfKernSubtable();
			if (valuesPosition > 0U)
			{
				windowConverter.IsValid = (position + (long)((ulong)valuesPosition) <= lastVariable.Length);
			}
			windowConverter.activeOptions = OtfTable.DisposeBitmap(lastVariable, ref windowConverter.isValid);
			windowConverter.syncObjectCache = OtfTable.DisposeBitmap(lastVariable, ref windowConverter.isValid);
			ushort num = OtfTable.DisposeBitmap(lastVariable, ref windowConverter.isValid);
			windowConverter.propStoreSet = ((num & 1) == 1);
			windowConverter.currentQuery = ((num & 2) == 2);
			windowConverter.activeHandler = ((num & 4) == 4);
			windowConverter.nextHandler = ((num & 8) == 8);
			// Only the high byte holds the format; just format 0 pairs are read, so other formats
			// leave the map empty.
			windowConverter.filterInitialized = (byte)(num >> 8);
			if (windowConverter.filterInitialized == 0)
			{
				// Caps the pair count by what the stored length can hold, 6 bytes per pair after
				// 14 header bytes; a length of 74 allows at most 10 pairs.
				ushort num2 = (ushort)(((int)windowConverter.syncObjectCache - 6 - 8) / 6);
				ushort num3 = OtfTable.DisposeBitmap(lastVariable, ref windowConverter.isValid);
				if (num3 > num2)
				{
					num3 = num2;
				}
				// Skips the 6 bytes that follow the pair count so reading starts at the first
				// pair.
				long num4 = lastVariable.Seek(6L, SeekOrigin.Current);
				for (int i = 0; i < (int)num3; i++)
				{
					ushort key = OtfTable.DisposeBitmap(lastVariable, ref windowConverter.isValid);
					ushort key2 = OtfTable.DisposeBitmap(lastVariable, ref windowConverter.isValid);
					short value = OtfTable.DisposeBookmark(lastVariable, ref windowConverter.isValid);
					value = (short)((double)value * 1000.0 / (double)variableCache + 0.5);
					// The key packs the left glyph in the high 16 bits and the right glyph in the
					// low 16; a repeated pair keeps the last value.
					windowConverter.KerningPairs[((uint)key << 16) + (uint)key2] = value;
				}
			}
			return windowConverter;
		}

		private ushort activeOptions;

		private ushort syncObjectCache;

		private bool propStoreSet;

		private bool currentQuery;

		private bool activeHandler;

		private bool nextHandler;

		private byte filterInitialized;

		private Dictionary<uint, short> timerToken;
	}
}
