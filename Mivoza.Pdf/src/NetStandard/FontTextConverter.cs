using System;
using System.Collections.Generic;
using System.Globalization;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Encodings;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Turns string bytes into glyphs carrying a character code and Unicode text. It uses the
	/// encoding picked from the font dictionary when the converter is constructed.
	/// </summary>
	internal class FontTextConverter
	{
		/// <summary>
		/// Caps range loops so a range end above 16 bits stops at 65535.
		/// </summary>
		private const int MaxCharCode = 65535;

		private PdfEncoding encoding;

		internal FontTextConverter(PdfCosDictionary lastVariable, PdfEncodingCollection valuesPosition)
		{
			this.encoding = GetEncoding(lastVariable, valuesPosition);
		}

		internal PdfEncoding Encoding => encoding;

		internal List<PdfTextGlyph> DecodeToGlyphs(byte[] lastVariable)
		{
			List<PdfTextGlyph> list = new List<PdfTextGlyph>();
			if (this.encoding is SingleByteEncoding)
			{
				// One glyph per byte.
				for (int i = 0; i < lastVariable.Length; i++)
				{
					PdfTextGlyph pdfTextGlyph = new PdfTextGlyph();
					pdfTextGlyph.UpdateAspect = lastVariable[i];
					pdfTextGlyph.Text = new string(this.encoding.JoinSymbol(lastVariable[i]));
					list.Add(pdfTextGlyph);
				}
			}
			else if (this.encoding is CMapTableEncoding)
			{
				CMapTableEncoding builder = (CMapTableEncoding)this.encoding;
				list.AddRange(builder.SplitGlyphs(lastVariable));
			}
			else if (this.encoding is ToUnicodeEncoding)
			{
				ToUnicodeEncoding templateSerializer = (ToUnicodeEncoding)this.encoding;
				for (int j = 0; j < lastVariable.Length; j++)
				{
					PdfTextGlyph pdfTextGlyph2 = new PdfTextGlyph();
					// A code starts as one byte if that byte is accepted. A two-byte code formed
					// with the next byte takes priority and consumes both bytes. For example, 01
					// 41 gives code 321.
					if (templateSerializer.SelectAssembly(lastVariable[j]))
					{
						pdfTextGlyph2.UpdateAspect = lastVariable[j];
					}
					if (j + 1 < lastVariable.Length)
					{
						int num = lastVariable[j] * 256 + lastVariable[j + 1];
						if (templateSerializer.UnregisterPartition(num))
						{
							j++;
							pdfTextGlyph2.UpdateAspect = num;
							pdfTextGlyph2.CopyStream = 2;
						}
					}
					char[] array = this.encoding.JoinSymbol(pdfTextGlyph2.UpdateAspect);
					// Unmapped codes can yield null, which leaves Text unset.
					if (array != null)
					{
						pdfTextGlyph2.Text = new string(array);
					}
					list.Add(pdfTextGlyph2);
				}
			}
			else if (this.encoding is EmptyEncoding || this.encoding is IdentityEncoding)
			{
				// Big-endian two-byte codes. For example, 00 41 gives 65. An odd trailing byte is
				// ignored.
				for (int k = 0; k < lastVariable.Length / 2; k++)
				{
					PdfTextGlyph pdfTextGlyph3 = new PdfTextGlyph();
					pdfTextGlyph3.CopyStream = 2;
					pdfTextGlyph3.UpdateAspect = lastVariable[2 * k] * 256 + lastVariable[2 * k + 1];
					pdfTextGlyph3.Text = new string(this.encoding.JoinSymbol(pdfTextGlyph3.UpdateAspect));
					list.Add(pdfTextGlyph3);
				}
			}
			else
			{
				// With no known encoding, each byte value becomes the character with that same
				// value.
				for (int l = 0; l < lastVariable.Length; l++)
				{
					PdfTextGlyph pdfTextGlyph4 = new PdfTextGlyph();
					pdfTextGlyph4.UpdateAspect = lastVariable[l];
					pdfTextGlyph4.Text = ((char)lastVariable[l]).ToString();
					list.Add(pdfTextGlyph4);
				}
			}
			return list;
		}

		private PdfEncoding GetEncoding(PdfCosDictionary lastVariable, PdfEncodingCollection valuesPosition)
		{
			this.encoding = null;
			// Stays true only for WinAnsi fonts that have no FontFile, FontFile2 or FontFile3
			// stream. In that case the ToUnicode CMap below is skipped.
			bool flag = false;
			string text = "";
			if (lastVariable[PdfNames.Encoding] != null)
			{
				PdfCosName pdfCosName = lastVariable[PdfNames.Encoding] as PdfCosName;
				if (pdfCosName != null)
				{
					text = pdfCosName.Value;
					flag = (text == PdfNames.WinAnsiEncoding.Value);
					if (flag)
					{
						PdfCosDictionary pdfCosDictionary = lastVariable[PdfNames.FontDescriptor] as PdfCosDictionary;
						if (pdfCosDictionary != null)
						{
							PdfCosStream pdfCosStream = pdfCosDictionary[PdfNames.FontFile] as PdfCosStream;
							PdfCosStream pdfCosStream2 = pdfCosDictionary[PdfNames.FontFile2] as PdfCosStream;
							PdfCosStream pdfCosStream3 = pdfCosDictionary[PdfNames.FontFile3] as PdfCosStream;
							flag = (((pdfCosStream != null) ? pdfCosStream : ((pdfCosStream2 != null) ? pdfCosStream2 : pdfCosStream3)) == null);
						}
					}
					SetEncodingFromName(pdfCosName, false);
					// Names not handled by SetEncodingFromName are matched against the supplied
					// encodings, and the first match wins.
					if (this.encoding == null && valuesPosition != null)
					{
						for (int i = 0; i < valuesPosition.Count; i++)
						{
							if (text == valuesPosition[i].DeployClient)
							{
								this.encoding = valuesPosition[i];
								break;
							}
						}
					}
				}
				else
				{
					// An encoding dictionary supplies a base encoding plus Differences.
					PdfCosDictionary pdfCosDictionary2 = lastVariable[PdfNames.Encoding] as PdfCosDictionary;
					if (pdfCosDictionary2 != null)
					{
						ApplyDifferences(pdfCosDictionary2);
					}
				}
			}
			else
			{
				// With no /Encoding entry, the font is read as WinAnsi.
				SetEncodingFromName(PdfNames.WinAnsiEncoding, false);
			}
			PdfCosStream pdfCosStream4 = lastVariable[PdfNames.ToUnicode] as PdfCosStream;
			if (!flag && pdfCosStream4 != null)
			{
				// The as cast passes null when the previous encoding is not single-byte.
				this.encoding = new ToUnicodeEncoding(this.encoding as SingleByteEncoding);
				ReadToUnicodeCMap(pdfCosStream4);
			}
			// This runs only without a ToUnicode CMap. Missing Registry or Ordering entries
			// default to empty strings, so they never match.
			if (text == "/Identity-H" && pdfCosStream4 == null)
			{
				PdfCosArray pdfCosArray = lastVariable[PdfNames.DescendantFonts] as PdfCosArray;
				if (pdfCosArray != null)
				{
					lastVariable = (pdfCosArray[0] as PdfCosDictionary);
					if (lastVariable != null)
					{
						PdfCosDictionary pdfCosDictionary3 = lastVariable[PdfNames.CIDSystemInfo] as PdfCosDictionary;
						if (pdfCosDictionary3 != null)
						{
							string keyValueAsString = pdfCosDictionary3.GetKeyValueAsString(PdfNames.Registry, "");
							string keyValueAsString2 = pdfCosDictionary3.GetKeyValueAsString(PdfNames.Ordering, "");
							if (keyValueAsString + "-" + keyValueAsString2 == "Adobe-Japan1")
							{
								this.encoding = AdobeJapan1Ucs2Encoding.DeployMenuItem;
							}
						}
					}
				}
			}
			return this.encoding;
		}

		/// <summary>
		/// When the flag is true, the three single-byte families get a new instance, because
		/// ApplyDifferences writes into the result. Unknown names leave encoding unchanged.
		/// </summary>
		private void SetEncodingFromName(PdfCosName lastVariable, bool valuesPosition)
		{
			string value = lastVariable.Value;
			if (value != null)
			{
				switch (value)
				{
				case "/StandardEncoding":
				case "/AdobeStandardEncoding":
				case "/WinAnsiEncoding":
					this.encoding = (valuesPosition ? new MultiCharWinAnsiEncoding() : WinAnsiEncoding.DeployMenuItem);
					break;
				case "/MacRomanEncoding":
					this.encoding = (valuesPosition ? new MacRomanEncoding() : MacRomanEncoding.DeployMenuItem);
					break;
				case "/PDFDocEncoding":
					this.encoding = (valuesPosition ? new PdfDocEncoding() : PdfDocEncoding.DeployMenuItem);
					break;
				case "/Identity-H":
				case "/UniJIS-UCS2-HW-H":
				case "/UniCNS-UTF16-H":
				case "/UniJIS-UTF16-H":
				case "/UniGB-UCS2-H":
				case "/UniKS-UCS2-H":
				case "/UniGB-UTF16-H":
				case "/UniCNS-UCS2-H":
				case "/UniJIS-UCS2-H":
				case "/UniKS-UTF16-H":
					this.encoding = IdentityEncoding.CopyCondition;
					break;
				case "/Identity-V":
				case "/UniJIS-UCS2-HW-V":
				case "/UniCNS-UTF16-V":
				case "/UniJIS-UTF16-V":
				case "/UniGB-UCS2-V":
				case "/UniKS-UCS2-V":
				case "/UniGB-UTF16-V":
				case "/UniCNS-UCS2-V":
				case "/UniJIS-UCS2-V":
				case "/UniKS-UTF16-V":
					this.encoding = IdentityEncoding.TestStream;
					break;
				case "/90ms-RKSJ-H":
				case "/90ms-RKSJ-V":
					this.encoding = new ShiftJisEncoding();
					break;
				}
			}
		}

		/// <summary>
		/// Differences rule: a number sets the current code, and each following name assigns that
		/// code and then advances it. For example, [32 /space /exclam] maps codes 32 and 33.
		/// </summary>
		private void ApplyDifferences(PdfCosDictionary lastVariable)
		{
			PdfCosName pdfCosName = lastVariable[PdfNames.BaseEncoding] as PdfCosName;
			if (pdfCosName == null)
			{
				pdfCosName = PdfNames.WinAnsiEncoding;
			}
			SetEncodingFromName(pdfCosName, true);
			// A BaseEncoding name that is not recognised also falls back to WinAnsi.
			if (this.encoding == null)
			{
				SetEncodingFromName(PdfNames.WinAnsiEncoding, true);
			}
			PdfCosArray pdfCosArray = lastVariable[PdfNames.Differences] as PdfCosArray;
			if (pdfCosArray != null)
			{
				int num = 0;
				for (int i = 0; i < pdfCosArray.Length; i++)
				{
					PdfCosName pdfCosName2 = pdfCosArray[i] as PdfCosName;
					if (pdfCosName2 != null)
					{
						// Drops the leading slash.
						string text = pdfCosName2.Value.Substring(1);
						// Small-cap names resolve like their base glyph names.
						if (text.EndsWith(".sc"))
						{
							text = text.Remove(text.Length - 3);
						}
						char valuesPosition;
						if (PdfAdobeGlyphList.UpdateRegistry.TryGetValue(text, out valuesPosition))
						{
							this.encoding.AllocateAspect(num, valuesPosition.ToString());
						}
						else if (text.StartsWith("uni"))
						{
							text = text.Substring(3);
							// Only exactly four hex digits are accepted after "uni".
							if (text.Length == 4)
							{
								int num2 = 0;
								if (int.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out num2))
								{
									this.encoding.AllocateAspect(num, ((char)num2).ToString());
								}
							}
						}
						else if (text.StartsWith("u"))
						{
							text = text.Substring(1);
							if (text.Length > 0)
							{
								int num3 = 0;
								if (int.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out num3))
								{
									// Values up to 0xFFFF outside the surrogate block map to one
									// char. Values up to 0x10FFFF become a surrogate pair, for
									// example u1F600. Larger values are ignored.
									if (num3 <= 65535)
									{
										if (num3 < 55296 || num3 > 57343)
										{
											this.encoding.AllocateAspect(num, ((char)num3).ToString());
										}
									}
									else if (num3 <= 1114111)
									{
										this.encoding.AllocateAspect(num, char.ConvertFromUtf32(num3));
									}
								}
							}
						}
						// The code advances even for unresolved names, so later names keep their
						// positions.
						num++;
						continue;
					}
					PdfCosNumber pdfCosNumber = pdfCosArray[i] as PdfCosNumber;
					if (pdfCosNumber != null)
					{
						num = (int)pdfCosNumber.Value;
					}
				}
			}
		}

		/// <summary>
		/// Collects the operand strings of each CMap entry in array2, each byte written as two
		/// table entries wrapped in delimiters (2n + 2 bytes), and hands complete entries to the
		/// parsers below. flag marks bfrange, flag2 bfchar, flag3 cidrange, and num3 counts strings
		/// in the current entry.
		/// </summary>
		private void ReadToUnicodeCMap(PdfCosStream lastVariable)
		{
			byte[] array = new byte[16384];
			byte[] array2 = new byte[16384];
			int num = 0;
			byte[] array3 = new byte[16]
			{
				48,
				49,
				50,
				51,
				52,
				53,
				54,
				55,
				56,
				57,
				65,
				66,
				67,
				68,
				69,
				70
			};
			bool flag = false;
			bool flag2 = false;
			bool flag3 = false;
			PdfBlockStream pdfBlockStream = lastVariable.DecodedStream as PdfBlockStream;
			bool flag4 = false;
			int num2 = 0;
			int num3 = 0;
			PdfObjectParser methodQueue = new PdfObjectParser(pdfBlockStream);
			while (!flag4)
			{
				PdfObjectTokenType valuesPosition;
				// A negative length ends parsing.
				num2 = methodQueue.Tokenizer.ReadToken(array, out valuesPosition);
				if (num2 < 0)
				{
					flag4 = true;
					break;
				}
				switch (valuesPosition)
				{
				case PdfObjectTokenType.EndStream:
				case PdfObjectTokenType.EndOfFile:
					flag4 = true;
					break;
				// A bracketed destination list: everything up to the closing token is copied into
				// the same buffer and parsed as one bfrange entry.
				case PdfObjectTokenType.ArrayStart:
					while (valuesPosition != PdfObjectTokenType.ArrayEnd && valuesPosition != PdfObjectTokenType.EndStream && valuesPosition != PdfObjectTokenType.EndOfFile)
					{
						if (valuesPosition == PdfObjectTokenType.ArrayStart)
						{
							if (num2 >= 0 && num + num2 <= array2.Length)
							{
								Array.Copy(array, 0, array2, num, num2);
								num += num2;
							}
						}
						else if (valuesPosition == PdfObjectTokenType.String && num2 >= 0 && num + 2 * num2 + 2 <= array2.Length)
						{
							array2[num++] = 60;
							for (int j = 0; j < num2; j++)
							{
								array2[num++] = array3[array[j] / 16];
								array2[num++] = array3[array[j] % 16];
							}
							array2[num++] = 62;
						}
						num2 = methodQueue.Tokenizer.ReadToken(array, out valuesPosition);
					}
					if (valuesPosition == PdfObjectTokenType.ArrayEnd)
					{
						if (num2 >= 0 && num + num2 <= array2.Length)
						{
							Array.Copy(array, 0, array2, num, num2);
							num += num2;
						}
						if (flag)
						{
							ReadBfRange(array2, num);
						}
						num3 = 0;
						num = 0;
					}
					else
					{
						// The stream ended inside the array, so parsing stops.
						flag4 = true;
					}
					break;
				case PdfObjectTokenType.OtherKeyword:
				{
					string text = WinAnsiEncoding.DeployMenuItem.DisconnectServer(array, 0, num2);
					if (text == "beginbfchar")
					{
						flag2 = true;
						num3 = 0;
						num = 0;
					}
					if (text == "beginbfrange")
					{
						flag = true;
						num3 = 0;
						num = 0;
					}
					if (text == "begincidrange")
					{
						flag3 = true;
						num3 = 0;
						num = 0;
					}
					if (text == "endbfchar")
					{
						flag2 = false;
					}
					if (text == "endbfrange")
					{
						flag = false;
					}
					if (text == "endcidrange")
					{
						flag3 = false;
					}
					break;
				}
				case PdfObjectTokenType.String:
					// An entry that would overflow the buffer is dropped, and collection restarts.
					if (num + 2 * num2 + 2 > array2.Length)
					{
						num3 = 0;
						num = 0;
						break;
					}
					array2[num++] = 60;
					for (int i = 0; i < num2; i++)
					{
						array2[num++] = array3[array[i] / 16];
						array2[num++] = array3[array[i] % 16];
					}
					array2[num++] = 62;
					num3++;
					// A bfchar entry is two strings. Outside any section the buffer is discarded,
					// while range sections wait for a third string.
					if (num3 == 2)
					{
						if (flag2)
						{
							ReadBfChar(array2, num);
							num3 = 0;
							num = 0;
						}
						else if (!(flag | flag3))
						{
							num3 = 0;
							num = 0;
						}
					}
					// A bfrange entry, or a cidrange entry written with three strings, is
					// complete.
					if (num3 == 3)
					{
						if (flag)
						{
							ReadBfRange(array2, num);
						}
						else if (flag3)
						{
							ReadCidRange(array2, num);
						}
						num3 = 0;
						num = 0;
					}
					break;
				case PdfObjectTokenType.Integer:
					// A cidrange entry ends with a decimal start value. Its raw digits are
					// appended after the two bound strings.
					if (flag3 && num + num2 <= array2.Length)
					{
						for (int k = 0; k < num2; k++)
						{
							array2[num++] = array[k];
						}
						ReadCidRange(array2, num);
					}
					break;
				}
			}
		}

		/// <summary>
		/// The first two strings are the low and high codes, and the byte length of the low code
		/// becomes the code length for the whole range. Later strings are destinations, split into
		/// UTF-16 units every four hex digits.
		/// </summary>
		private void ReadBfRange(byte[] lastVariable, int valuesPosition)
		{
			int[] array = new int[2];
			int[] array2 = new int[2];
			int num = 0;
			List<List<char>> list = new List<List<char>>();
			List<char> list2 = new List<char>();
			int num2 = 0;
			int num3 = 0;
			bool flag = false;
			bool flag2 = false;
			for (int i = 0; i < valuesPosition; i++)
			{
				if (lastVariable[i] == 60)
				{
					flag = true;
				}
				else if (lastVariable[i] == 62)
				{
					flag = false;
					if (flag2)
					{
						if (num3 > 0)
						{
							// A trailing group shorter than four digits still becomes one unit.
							list2.Add((char)num2);
							num2 = 0;
							num3 = 0;
						}
						list.Add(list2);
						list2 = new List<char>();
					}
					else if (num < array.Length)
					{
						array2[num] = num3 / 2;
						array[num++] = num2;
						if (num >= 2)
						{
							flag2 = true;
						}
					}
					num2 = 0;
					num3 = 0;
				}
				else if (lastVariable[i] == 91)
				{
					flag2 = true;
				}
				else if (lastVariable[i] == 93)
				{
					flag2 = false;
				}
				else if (flag)
				{
					num2 = ((num2 << 4) + PdfTokenizer.HexDigitValue(lastVariable[i]));
					num3++;
					if (num3 == 4 & flag2)
					{
						list2.Add((char)num2);
						num2 = 0;
						num3 = 0;
					}
				}
			}
			// With a single destination, consecutive codes increment its last unit. For example,
			// <0020><0022><0041> maps to A, B and C.
			if (list.Count == 1)
			{
				List<char> list3 = list[0];
				if (list3.Count > 0 && array[0] >= 0)
				{
					int num4 = list3[list3.Count - 1];
					int num5 = Math.Min(array[1], MaxCharCode);
					for (int j = array[0]; j <= num5; j++)
					{
						string values = new string(list3.ToArray());
						this.encoding.AllocateAspect(j, values);
						(this.encoding as ToUnicodeEncoding).SetCodeLength(j, array2[0]);
						num4++;
						list3[list3.Count - 1] = (char)num4;
					}
				}
			}
			else if (array[0] >= 0)
			{
				int num6 = Math.Min(array[1], MaxCharCode);
				// With a destination list, each code takes its own element, stopping at whichever
				// runs out first.
				for (int k = array[0]; k <= num6 && k - array[0] < list.Count; k++)
				{
					string values2 = new string(list[k - array[0]].ToArray());
					this.encoding.AllocateAspect(k, values2);
					(this.encoding as ToUnicodeEncoding).SetCodeLength(k, array2[0]);
				}
			}
		}

		/// <summary>
		/// Two hex bounds followed by decimal digits for the starting CID. Each code maps to that
		/// CID plus its offset from the low bound, so &lt;0020&gt;&lt;0022&gt; 100 maps to 100, 101
		/// and 102.
		/// </summary>
		private void ReadCidRange(byte[] lastVariable, int valuesPosition)
		{
			int[] array = new int[2];
			int[] array2 = new int[2];
			int num = 0;
			List<List<char>> list = new List<List<char>>();
			List<char> list2 = new List<char>();
			int num2 = 0;
			int num3 = 0;
			bool flag = false;
			bool flag2 = false;
			for (int i = 0; i < valuesPosition; i++)
			{
				if (lastVariable[i] == 60)
				{
					flag = true;
				}
				else if (lastVariable[i] == 62)
				{
					flag = false;
					if (flag2)
					{
						if (num3 > 0)
						{
							list2.Add((char)num2);
							num2 = 0;
							num3 = 0;
						}
						list.Add(list2);
						list2 = new List<char>();
					}
					else
					{
						array2[num] = num3 / 2;
						array[num++] = num2;
						if (num >= 2)
						{
							flag2 = true;
						}
					}
					num2 = 0;
					num3 = 0;
				}
				else if (flag)
				{
					num2 = ((num2 << 4) + PdfTokenizer.HexDigitValue(lastVariable[i]));
					num3++;
					if (num3 == 4 & flag2)
					{
						list2.Add((char)num2);
						num2 = 0;
						num3 = 0;
					}
				}
				else
				{
					// Digits outside strings accumulate after the last bound resets num2.
					num2 = num2 * 10 + (lastVariable[i] - 48);
				}
			}
			int num4 = Math.Min(array[1], MaxCharCode);
			// The start is clamped to 0.
			for (int j = Math.Max(array[0], 0); j <= num4; j++)
			{
				char c = (char)(num2 + (j - array[0]));
				string values = c.ToString();
				this.encoding.AllocateAspect(j, values);
				(this.encoding as ToUnicodeEncoding).SetCodeLength(j, array2[0]);
			}
		}

		/// <summary>
		/// One source code followed by one destination. Only complete four-digit groups become
		/// units, and the mapping is stored only when exactly one destination was read.
		/// </summary>
		private void ReadBfChar(byte[] lastVariable, int valuesPosition)
		{
			int[] array = new int[1];
			int[] array2 = new int[1];
			int num = 0;
			List<List<char>> list = new List<List<char>>();
			List<char> list2 = new List<char>();
			int num2 = 0;
			int num3 = 0;
			bool flag = false;
			bool flag2 = false;
			for (int i = 0; i < valuesPosition; i++)
			{
				if (lastVariable[i] == 60)
				{
					flag = true;
				}
				else if (lastVariable[i] == 62)
				{
					flag = false;
					if (flag2)
					{
						list.Add(list2);
						list2 = new List<char>();
					}
					else
					{
						array2[num] = num3 / 2;
						array[num++] = num2;
						if (num >= 1)
						{
							flag2 = true;
						}
					}
					num2 = 0;
					num3 = 0;
				}
				else if (flag)
				{
					num2 = ((num2 << 4) + PdfTokenizer.HexDigitValue(lastVariable[i]));
					num3++;
					if (num3 == 4 & flag2)
					{
						list2.Add((char)num2);
						num2 = 0;
						num3 = 0;
					}
				}
			}
			if (list.Count == 1)
			{
				string values = new string(list[0].ToArray());
				this.encoding.AllocateAspect(array[0], values);
				(this.encoding as ToUnicodeEncoding).SetCodeLength(array[0], array2[0]);
			}
		}
	}
}
