/*
 * Maps character codes read from PDF content to CID values, using a CMap parsed from a stream,
 * built as an identity map, or chosen by a predefined name. Code space ranges decide how many
 * bytes form one code (RemoveActivator). Mapping ranges in addressCollection turn a code into a
 * value in one of three ways: a base plus an offset, an index into the shared versionPosition
 * table, or a counted list of values. Builders add ranges through FormatMenuItem, which caps each
 * span at 0x3FFF, and RebuildContext sorts those ranges and merges neighbours. SearchServer and
 * ExitDisk binary search the ranges and defer to the QuoteActivity map when no range holds the
 * code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Globalization;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Render.NetStandard
{
	internal partial class WindowProvider
	{
		internal WindowProvider()
		{
			childKeywords = new List<ActivatorProvider>();
			addressCollection = new List<PathDictionary>();
			versionPosition = new List<ushort>();
		}

		/// <summary>
		/// CMap name; ClearImage sets it to "Identity-H" or "Identity-V".
		/// </summary>
		internal string ReplaceBookmark
		{
			get { return idLength; }
			set { idLength = value; }
		}

		/// <summary>
		/// Fallback map that SearchServer and ExitDisk recurse into when no local range holds the
		/// code; the chain is followed until a map with no fallback.
		/// </summary>
		internal WindowProvider QuoteActivity
		{
			get { return parentGenerator; }
			set { parentGenerator = value; }
		}

		/// <summary>
		/// True for Identity-H and for every map parsed by SortNetwork, false for Identity-V.
		/// </summary>
		internal bool DetachBitmap
		{
			get { return previousKeywords; }
			set { previousKeywords = value; }
		}

		internal List<ActivatorProvider> OpenTreeNode
		{
			get { return childKeywords; }
		}

		internal List<PathDictionary> OpenEmulator
		{
			get { return addressCollection; }
		}

		internal List<ushort> ListWindow
		{
			get { return versionPosition; }
		}

		/// <summary>
		/// Appends a value to the shared table and reports success; it refuses once the table holds
		/// 0x10000 entries so every index still fits the ushort base field, and callers then keep
		/// the item as its own range.
		/// </summary>
		private bool DeleteSelection(ushort idLength)
		{
			if (versionPosition.Count >= 0x10000)
			{
				return false;
			}
			versionPosition.Add(idLength);
			return true;
		}

		/// <summary>
		/// Adds a mapping range of codes idLength..parentGenerator, whose value starts at
		/// childKeywords; an inverted range is dropped.
		/// </summary>
		internal void FormatMenuItem(ushort idLength, ushort parentGenerator, PcitureInvoker previousKeywords, ushort childKeywords)
		{
			if (idLength > parentGenerator)
			{
				return;
			}

			// Spans are capped at 0x3FFF, e.g. 0..0x5000 with base 100 becomes 0..0x3FFF with base
			// 100 and 0x3FFF..0x5000 with base 100+0x3FFF, recursing until each piece fits.
			if (parentGenerator - idLength > 0x3FFF)
			{
				this.FormatMenuItem(idLength, (ushort)(idLength + 0x3FFF), previousKeywords, childKeywords);
				this.FormatMenuItem((ushort)(idLength + 0x3FFF), parentGenerator, previousKeywords, (ushort)(childKeywords + 0x3FFF));
				return;
			}

			PathDictionary rangeItem = new PathDictionary();
			rangeItem.AddStore = idLength;
			// The stored length is end minus start, so a single code has length 0.
			rangeItem.UnregisterResource = (ushort)(parentGenerator - idLength);
			rangeItem.QuoteActivity = previousKeywords;
			rangeItem.DetachBitmap = childKeywords;
			this.addressCollection.Add(rangeItem);
		}

		/// <summary>
		/// Maps a range to consecutive values from previousKeywords, with type 0 for a single code
		/// and type 1 otherwise.
		/// </summary>
		internal void SplitStore(ushort idLength, ushort parentGenerator, ushort previousKeywords)
		{
			this.FormatMenuItem(idLength, parentGenerator, (PcitureInvoker)((parentGenerator - idLength == 0) ? 0 : 1), previousKeywords);
		}

		/// <summary>
		/// Sorts ranges and compacts them in place: resultIdx is the last kept entry, and each
		/// later entry is either merged into it or copied to the next slot.
		/// </summary>
		internal void RebuildContext()
		{
			if (addressCollection.Count <= 1)
			{
				return;
			}

			// The binary searches step by AddStore and ReplaceBookmark, so they rely on this
			// ordering.
			addressCollection.Sort(PathDictionary.OpenTreeNode);
			int resultIdx = 0;
			PathDictionary resultItem = addressCollection[resultIdx];
			int itemIdx = 1;
			PathDictionary item = addressCollection[itemIdx];

			while (itemIdx < addressCollection.Count)
			{
				// Ranges of this type are never merged.
				if (addressCollection[itemIdx].QuoteActivity == PcitureInvoker.childKeywords)
				{
					addressCollection[++resultIdx] = addressCollection[itemIdx];
				}
				else if (addressCollection[resultIdx].ReplaceBookmark + 0x1 == addressCollection[itemIdx].AddStore)
				{
					// Values continue across the gap when the kept range's last value plus one
					// equals the next base, e.g. 10..19 based at 5 followed by 20..29 based at 15.
					if (addressCollection[resultIdx].ReplaceBookmark - addressCollection[resultIdx].AddStore + addressCollection[resultIdx].DetachBitmap + 0x1 == addressCollection[itemIdx].DetachBitmap)
					{
						// Contiguous codes and values simply widen the kept range, provided the
						// merged span stays within 0x3FFF.
						if ((addressCollection[resultIdx].QuoteActivity == 0 || addressCollection[resultIdx].QuoteActivity == PcitureInvoker.parentGenerator) && (addressCollection[itemIdx].ReplaceBookmark - addressCollection[resultIdx].AddStore <= 0x3FFF))
						{
							addressCollection[resultIdx].QuoteActivity = PcitureInvoker.parentGenerator;
							addressCollection[resultIdx].UnregisterResource = (ushort)((addressCollection[itemIdx].ReplaceBookmark - addressCollection[resultIdx].AddStore));
						}
						else if (addressCollection[resultIdx].QuoteActivity == PcitureInvoker.previousKeywords && addressCollection[itemIdx].QuoteActivity == 0 && addressCollection[itemIdx].ReplaceBookmark - addressCollection[resultIdx].AddStore <= 0x3FFF)
						{
							// A table range absorbs a following single code by appending its value
							// to the table.
							if (this.DeleteSelection(addressCollection[itemIdx].DetachBitmap))
							{
								addressCollection[resultIdx].UnregisterResource = (ushort)((addressCollection[itemIdx].ReplaceBookmark - addressCollection[resultIdx].AddStore));
							}
							else
							{
								addressCollection[++resultIdx] = addressCollection[itemIdx];
							}
						}
						else if (addressCollection[resultIdx].QuoteActivity == PcitureInvoker.previousKeywords && addressCollection[itemIdx].QuoteActivity == PcitureInvoker.parentGenerator)
						{
							addressCollection[++resultIdx] = addressCollection[itemIdx];
						}
						else
						{
							addressCollection[++resultIdx] = addressCollection[itemIdx];
						}
					}
					else if (addressCollection[resultIdx].QuoteActivity == 0 && addressCollection[itemIdx].QuoteActivity == 0)
					{
						// Two adjacent single codes with unrelated values become a two-entry table
						// range.
						if (this.DeleteSelection(addressCollection[resultIdx].DetachBitmap) && this.DeleteSelection(addressCollection[itemIdx].DetachBitmap))
						{
							addressCollection[resultIdx].QuoteActivity = PcitureInvoker.previousKeywords;
							addressCollection[resultIdx].UnregisterResource = (ushort)((addressCollection[itemIdx].ReplaceBookmark - addressCollection[resultIdx].AddStore));
							// The base points at the first of the two values just appended, e.g.
							// codes 5→10 and 6→20 with an empty table give base 0 and table [10,
							// 20].
							addressCollection[resultIdx].DetachBitmap = (ushort)(versionPosition.Count - 0x2);
						}
						else
						{
							addressCollection[++resultIdx] = addressCollection[itemIdx];
						}
					}
					else if (addressCollection[resultIdx].QuoteActivity == PcitureInvoker.previousKeywords && addressCollection[itemIdx].QuoteActivity == 0 && addressCollection[itemIdx].ReplaceBookmark - addressCollection[resultIdx].AddStore <= 0x3FFF)
					{
						if (this.DeleteSelection(addressCollection[itemIdx].DetachBitmap))
						{
							addressCollection[resultIdx].UnregisterResource = (ushort)((addressCollection[itemIdx].ReplaceBookmark - addressCollection[resultIdx].AddStore));
						}
						else
						{
							addressCollection[++resultIdx] = addressCollection[itemIdx];
						}
					}
					else
					{
						addressCollection[++resultIdx] = addressCollection[itemIdx];
					}
				}
				else
				{
					addressCollection[++resultIdx] = addressCollection[itemIdx];
				}
				itemIdx++;
			}
		}

		/// <summary>
		/// Reads one code starting at byte offset parentGenerator, trying lengths of 1 to 4 bytes
		/// and returning the first length whose value lies in a code space range of that byte
		/// count.
		/// </summary>
		internal int RemoveActivator(byte[] idLength, int parentGenerator, out int previousKeywords)
		{
			int code = 0; // sumator
			int j;
			int jl = Math.Min(idLength.Length - parentGenerator, 4);
			for (int i = 0; i < jl; i++)
			{
				// Bytes are combined big-endian, e.g. 0x81 then 0x40 gives 0x8140, which matches a
				// 2-byte range 0x8140..0x9FFC.
				code = (code << 8) | idLength[i + parentGenerator];
				for (j = 0; j < childKeywords.Count; j++)
				{
					if (childKeywords[j].UnregisterStream == i + 0x1)
					{
						if (code >= childKeywords[j].AddStore && code <= childKeywords[j].UnregisterResource)
						{
							previousKeywords = i + 0x1;
							return code;
						}
					}
				}
			}
			// With no match, or an offset at or past the end, one byte is consumed and code 0 is
			// returned.
			previousKeywords = 0x1;
			return 0;
		}

		/// <summary>
		/// Returns the single value for a code, or -1 when the code maps to a list or no map in the
		/// chain holds it.
		/// </summary>
		internal int SearchServer(int idLength)
		{
			int resolution = 0, low = 0, high = this.addressCollection.Count - 0x1;
			while (low <= high)
			{
				int isize = (low + high) >> 0x1;
				if (idLength < addressCollection[isize].AddStore)
				{
					high = isize - 0x1;
				}
				else if (idLength > addressCollection[isize].ReplaceBookmark)
				{
					low = isize + 0x1;
				}
				else
				{
					// Offset into the range plus its base, e.g. code 0x41 in a range starting at
					// 0x20 with base 1 gives 0x22.
					resolution = (idLength - addressCollection[isize].AddStore) + addressCollection[isize].DetachBitmap;
					if (addressCollection[isize].QuoteActivity == PcitureInvoker.previousKeywords)
					{
						// For table ranges the base is an index into versionPosition rather than a
						// value.
						return this.versionPosition[resolution];
					}
					else if (addressCollection[isize].QuoteActivity == PcitureInvoker.childKeywords)
					{
						return -0x1;
					}
					else
					{
						return resolution;
					}
				}
			}
			if (this.parentGenerator != null)
			{
				return this.parentGenerator.SearchServer(idLength);
			}
			return -0x1;
		}

		/// <summary>
		/// Writes the value or values for a code into parentGenerator and returns how many were
		/// written, with 0 when nothing matches.
		/// </summary>
		internal int ExitDisk(int idLength, int[] parentGenerator)
		{
			int i, low = 0, high = this.addressCollection.Count - 0x1, resolution;
			while (low <= high)
			{
				int isize = (low + high) >> 0x1;
				if (idLength < addressCollection[isize].AddStore)
				{
					high = isize - 0x1;
				}
				else if (idLength > addressCollection[isize].ReplaceBookmark)
				{
					low = isize + 0x1;
				}
				else
				{
					resolution = (idLength - addressCollection[isize].AddStore) + addressCollection[isize].DetachBitmap;
					if (addressCollection[isize].QuoteActivity == PcitureInvoker.previousKeywords)
					{
						parentGenerator[0] = this.versionPosition[resolution];
						return 0x1;
					}
					else if (addressCollection[isize].QuoteActivity == PcitureInvoker.childKeywords)
					{
						// List ranges point at a table slot holding a count, followed by that many
						// values.
						int offset = addressCollection[isize].DetachBitmap;
						if (offset >= versionPosition.Count)
						{
							return 0;
						}
						// The count is clipped to the caller's array size and to the entries left
						// in the table.
						int count = Math.Min(versionPosition[offset], Math.Min(parentGenerator.Length, versionPosition.Count - offset - 0x1));
						for (i = 0; i < count; i++)
						{
							parentGenerator[i] = this.versionPosition[offset + i + 0x1];
						}
						return count;
					}
					else
					{
						parentGenerator[0] = resolution;
						return 0x1;
					}
				}
			}
			if (this.parentGenerator != null)
			{
				return this.parentGenerator.ExitDisk(idLength, parentGenerator);
			}
			return 0;
		}

		/// <summary>
		/// Builds an identity map whose single code space covers 0..0xFFFF with parentGenerator as
		/// its byte count.
		/// </summary>
		internal static WindowProvider ClearImage(bool idLength, int parentGenerator)
		{
			var cmap = new WindowProvider();
			cmap.ReplaceBookmark = "Identity-" + (idLength ? "H" : "V");
			cmap.DetachBitmap = idLength;
			cmap.OpenTreeNode.Add(new ActivatorProvider((ushort)parentGenerator, 0x0, 0xFFFF));
			// Every chunk created by the split has its base equal to its start, so each code maps
			// to itself.
			cmap.SplitStore(0x0, 0xFFFF, 0x0);
			cmap.RebuildContext();
			return cmap;
		}

		/// <summary>
		/// Parses a CMap stream token by token, handling codespacerange pairs, cidchar pairs and
		/// cidrange triples; other tokens outside these sections are ignored.
		/// </summary>
		internal static WindowProvider SortNetwork(PdfCosStream idLength)
		{
			var cmap = new WindowProvider();
			cmap.DetachBitmap = true;
			// Tokens longer than this buffer are read in pieces.
			byte[] tokenBuffer = new byte[0x4000];
			bool charsMode = false, rangesMode = false, codespaceMode = false;
			PdfBlockStream input = idLength.DecodedStream as PdfBlockStream;
			bool handled = false;
			int tokenSize = 0;
			int localTokenIndex = 0;
			string[] tokenBuf = new string[0x40];

			while (!handled)
			{
				tokenSize = ClearDatabase(input, tokenBuffer);
				if (tokenSize <= 0)
				{
					handled = true;
					break;
				}
				// Keywords are compared after trimming; operand tokens below are re-decoded
				// without trimming.
				var token = Encoding.UTF8.GetString(tokenBuffer, 0x0, tokenSize).Trim();
				if (string.CompareOrdinal(token, "begincodespacerange") == 0)
				{
					codespaceMode = true;
					localTokenIndex = 0x0;
				}
				else if (string.CompareOrdinal(token, "endcodespacerange") == 0)
				{
					codespaceMode = false;
				}
				else if (string.CompareOrdinal(token, "begincidchar") == 0)
				{
					charsMode = true;
					localTokenIndex = 0x0;
				}
				else if (string.CompareOrdinal(token, "begincidrange") == 0)
				{
					rangesMode = true;
					localTokenIndex = 0x0;
				}
				else if (string.CompareOrdinal(token, "endcidchar") == 0)
				{
					charsMode = false;
				}
				else if (string.CompareOrdinal(token, "endcidrange") == 0)
				{
					rangesMode = false;
				}
				else if (codespaceMode)
				{
					tokenBuf[localTokenIndex++] = Encoding.UTF8.GetString(tokenBuffer, 0x0, tokenSize);
					if (localTokenIndex == 0x2)
					{
						tokenBuf[0x0] = StripDelimiters(tokenBuf[0x0]);
						tokenBuf[0x1] = StripDelimiters(tokenBuf[0x1]);
						ushort out0;
						bool ret0 = ushort.TryParse(tokenBuf[0x0], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out out0);
						ushort out1;
						bool ret1 = ushort.TryParse(tokenBuf[0x1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out out1);
						if (ret0 & ret1)
						{
							// The byte count is the number of hex digits divided by two, so
							// "<8140>" gives a 2-byte range; pairs that fail to parse are skipped.
							cmap.OpenTreeNode.Add(new ActivatorProvider((ushort)(tokenBuf[0x0].Length / 0x2), out0, out1));
						}
						localTokenIndex = 0x0;
					}
				}
				else if ((charsMode | rangesMode))
				{
					tokenBuf[localTokenIndex++] = Encoding.UTF8.GetString(tokenBuffer, 0x0, tokenSize);
					if (localTokenIndex == 0x2)
					{
						if (charsMode)
						{
							tokenBuf[0x0] = StripDelimiters(tokenBuf[0x0]);
							ushort out0;
							bool ret0 = ushort.TryParse(tokenBuf[0x0], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out out0);
							ushort out1;
							// The CID is a decimal number, while the code is hex inside
							// delimiters.
							bool ret1 = ushort.TryParse(tokenBuf[0x1], NumberStyles.Integer, CultureInfo.InvariantCulture, out out1);
							if (ret0 & ret1)
							{
								cmap.FormatMenuItem(out0, out0, PcitureInvoker.idLength, out1);
							}
							localTokenIndex = 0x0;
						}
						else
						{
							if (!rangesMode)
							{
								localTokenIndex = 0x0;
							}
						}
					}
					// A cidrange entry is complete after its third token: hex low, hex high and
					// decimal starting CID.
					if (localTokenIndex == 0x3)
					{
						if (rangesMode)
						{
							tokenBuf[0x0] = StripDelimiters(tokenBuf[0x0]);
							ushort out0;
							bool ret0 = ushort.TryParse(tokenBuf[0x0], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out out0);

							tokenBuf[0x1] = StripDelimiters(tokenBuf[0x1]);
							ushort out1;
							bool ret1 = ushort.TryParse(tokenBuf[0x1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out out1);

							ushort out2;
							bool ret2 = ushort.TryParse(tokenBuf[0x2], NumberStyles.Integer, CultureInfo.InvariantCulture, out out2);
							if (ret0 & ret1 & ret2)
							{
								cmap.FormatMenuItem(out0, out1, PcitureInvoker.parentGenerator, out2);
							}
						}
						localTokenIndex = 0x0;
					}
				}
			}

			return cmap;

		}

		/// <summary>
		/// Reads the next whitespace-delimited token into parentGenerator, skipping leading spaces,
		/// tabs, CR and LF, and returns its byte count; 0 signals the end of the stream.
		/// </summary>
		private static int ClearDatabase(Stream idLength, byte[] parentGenerator)
		{
			int j = 0x0, h;
			bool sol = false;
			while (j < parentGenerator.Length)
			{
				h = idLength.ReadByte();
				if (h == -0x1)
				{
					break;
				}
				else if (h == 0x20 || h == 0xA || h == 0xD || h == 0x9)
				{
					if (sol)
					{
						// The whitespace byte that ends a token is consumed.
						break;
					}
				}
				else
				{
					parentGenerator[j++] = (byte)h;
					sol = true;
				}
			}
			return j;
		}

		/// <summary>
		/// Drops the first and last characters, so "&lt;8140&gt;" becomes "8140"; input shorter
		/// than two characters gives an empty string, which then fails to parse.
		/// </summary>
		private static string StripDelimiters(string value)
		{
			if (value == null || value.Length < 0x2)
			{
				return string.Empty;
			}
			return value.Substring(0x1, value.Length - 0x2);
		}

		/// <summary>
		/// Returns the built-in map for a predefined CMap name, including its leading slash;
		/// several names share one builder, and any other name throws NotSupportedException.
		/// </summary>
		internal static WindowProvider JoinBitmap(string idLength)
		{
			WindowProvider ret = null;
			switch (idLength)
			{
				case "/Adobe-GB1-UCS2":
					ret = WindowProvider.ExtractDirectory();
					break;
				case "/Adobe-CNS1-UCS2":
					ret = WindowProvider.DisposeWindow();
					break;
				case "/Adobe-Japan1-UCS2":
					ret = WindowProvider.SaveStore();
					break;
				case "/Adobe-Japan2-UCS2":
					ret = WindowProvider.SaveStore();
					break;
				case "/Adobe-Korea1-UCS2":
					ret = WindowProvider.DetachOutline();
					break;
				case "/83pv-RKSJ-H":
					ret = WindowProvider.TestStream();
					break;
				case "/90ms-RKSJ-H":
					ret = WindowProvider.ListCommand();
					break;
				case "/90ms-RKSJ-V":
					ret = WindowProvider.ListCommand();
					break;
				case "/UniGB-UCS2-H":
					ret = WindowProvider.UpdateComponent();
					break;
				case "/UniGB-UTF16-H":
					ret = WindowProvider.ResolveTextFile();
					break;
				case "/GBK-EUC-H":
					ret = WindowProvider.ReduceSymbol();
					break;
				case "/UniJIS-UCS2-H":
					ret = WindowProvider.RegisterClient();
					break;
				case "/UniJIS-UTF16-H":
					ret = WindowProvider.RegisterClient();
					break;
				case "/KSCpc-EUC-H":
					ret = WindowProvider.DeployLine();
					break;
				case "/UniKS-UTF16-H":
					ret = WindowProvider.DisconnectSymbol();
					break;
				default:
					throw new NotSupportedException();
			}
			return ret;
		}

		private string idLength;
		private WindowProvider parentGenerator;
		private bool previousKeywords;
		/// <summary>
		/// Code space ranges consulted by RemoveActivator.
		/// </summary>
		private List<ActivatorProvider> childKeywords;
		/// <summary>
		/// Mapping ranges, sorted and merged by RebuildContext.
		/// </summary>
		private List<PathDictionary> addressCollection;
		/// <summary>
		/// Shared value table that table and list ranges index by their base.
		/// </summary>
		private List<ushort> versionPosition;
	}
}
