/*
 * Builds Code 128 output that mixes sets A, B and C. GetDataToEncode chooses a start set from the
 * first one or two characters, then stays in the current set for as long as it can: it latches to
 * C for runs of four or more digits, latches between A and B when two following characters need
 * the other set, and shifts for a single one. On every call it clears managerCount and refills it
 * with only the patterns this data needs, borrowed from fresh A, B and C instances.
 * CorrectChecksum gives each emitted symbol its own key, so equal characters from different sets
 * keep their own patterns. GetDataToEncode also stores the mod-103 checksum pattern under a free
 * key and saves that key's offset, which GetCheckSumSymbols adds after calling GetDataToEncode
 * again.
 */
using System;
using System.Text;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents the Code128 barcode, this class adds Code128 specific logic for data processing,
	/// choice of Code128 character sets (A, B and C), mode switching and checksum calculation.
	/// </summary>
	public class PdfCode128Barcode : Pdf1DBarcode
	{
		/// <summary>
		/// True for this class. PdfCode128ABarcode sets it to false, which makes GetCheckSumSymbols
		/// resolve the checksum through GetSymbolByValue instead of through the stored offset.
		/// </summary>
		protected bool isMixedBarcode;
		/// <summary>
		/// The multiple of 256 that CorrectChecksum added to the checksum value to reach a free
		/// key, or 0 when the value's own key was free. Each GetDataToEncode branch sets it.
		/// </summary>
		private int checksumOffcetValue;

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfCode128Barcode"/> class.
		/// </summary>
		public PdfCode128Barcode() : base()
		{
			this.QuietZones.Left = this.QuietZones.Right = 10;
			this.isMixedBarcode = true;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfCode128Barcode"/> class.
		/// </summary>
		/// <param name="data">Sets the <see cref="PdfBarcode.Data"/> property.</param>
		public PdfCode128Barcode(string data) :
			this()
		{
			this.Data = data;
		}

		/// <summary>
		/// Initializes barcode.
		/// </summary>
		protected override void Initialize()
		{
			// Only the stop symbol and general settings are fixed here. The start symbol is chosen
			// for each piece of data by GetDataToEncode, or fixed by a subclass such as
			// PdfCode128ABarcode.
			this.stopSymbol = 'ÿ';//barcode stop for Code128

			// Accepts ASCII 0 to 127 plus ð to ô. GetDataToEncode checks characters against the A
			// and B instances' sets, not against this string.
			this.allowedSymbols = "\x00\x01\x02\x03\x04\x05\x06\x07\x08\x09\x0A\x0B\x0C\x0D\x0E\x0F\x10\x11\x12\x13\x14\x15\x16\x17\x18\x19\x1A\x1B\x1C\x1D\x1E\x1F !\"#$%&\'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~\x7Fðñòóô";

			this.intercharacterGapSize = 0;
			this.enableCheckSum = true;
			this.showCheckSum = false;
		}

		/// <summary>
		/// Gets row of barcode symbols that represents encoded data's checksum.
		/// </summary>
		/// <returns>Checksum row symbols.</returns>
		internal protected override char[] GetCheckSumSymbols()
		{
			if (this.enableCheckSum)
			{
				// Calling GetDataToEncode first rebuilds managerCount and refreshes
				// checksumOffcetValue for the current data. The lookups and the offset below
				// therefore match this data rather than an earlier call.
				string dataToEncode = this.GetDataToEncode(this.data);

				// Each following symbol adds its Value times its 1-based position in the encoded
				// string. Switch symbols sit in that string like any other symbol, so they take a
				// weight too.
				int checkSum = this.managerCount[this.startSymbol].Value;

				for (int i = 0; i < dataToEncode.Length; i++)
				{
					// A character with no table entry adds nothing to the sum.
					if (this.managerCount.ContainsKey(dataToEncode[i]))
					{
						checkSum += this.managerCount[dataToEncode[i]].Value * (i + 1);
					}
				}

				checkSum = checkSum % 103;

				char checkSymbol = '\0';

				if (this.isMixedBarcode)
				{
					// GetDataToEncode filed the checksum pattern under the value plus this offset.
					// With value 33 and key '!' free the offset is 0; if that key were taken, the
					// key would be 33 + 256.
					checkSymbol = (char)(checkSum + this.checksumOffcetValue);
				}
				else
				{
					// PdfCode128ABarcode's fixed table holds one key per value, so the value maps
					// straight back to its symbol.
					checkSymbol = this.GetSymbolByValue(checkSum);
				}

				return new char[] { checkSymbol };
			}
			// With the checksum disabled the method returns null, not an empty array.
			return null;
		}

		/// <summary>
		/// Adds Code128 specififc logic to process original data.
		/// </summary>
		/// <param name="originalData">Original data value.</param>
		/// <returns>Processed data value.</returns>
		protected override string GetDataToEncode(string originalData)
		{
			int value = 0;

			BarcodeCharacter pattern = null;

			// These instances only supply start and stop symbols, allowed sets and patterns. This
			// object's own table is cleared and refilled below with just the entries this data
			// uses.
			PdfCode128ABarcode codeA = new PdfCode128ABarcode();
			PdfCode128BBarcode codeB = new PdfCode128BBarcode();
			PdfCode128CBarcode codeC = new PdfCode128CBarcode();

			this.managerCount.Clear();

			// Null is handled the same way as an empty string and also yields "".
			if (string.IsNullOrEmpty(originalData))
			{
				this.startSymbol = codeA.startSymbol;
				this.managerCount[codeA.startSymbol] = codeA.managerCount[codeA.startSymbol];

				this.stopSymbol = codeA.stopSymbol;
				this.managerCount[codeA.stopSymbol] = codeA.managerCount[codeA.stopSymbol];

				// With empty data only the start, stop and value 0 patterns exist, so the checksum
				// is 103 % 103 = 0 and resolves to the '\x00' pattern, with no offset.
				this.managerCount['\x00'] = codeA.managerCount['\x00'];
				this.checksumOffcetValue = 0;

				return "";
			}
			else if (originalData.Length == 1)
			{
				// A single character uses set A whenever A accepts it, and set B otherwise. Its
				// value gets weight 1, so "A" gives (103 + 33) % 103 = 33.
				if (codeA.allowedSymbols.IndexOf(originalData[0]) != -1)
				{
					value = 103;

					this.startSymbol = codeA.startSymbol;
					this.managerCount[codeA.startSymbol] = codeA.managerCount[codeA.startSymbol];

					this.stopSymbol = codeA.stopSymbol;
					this.managerCount[codeA.stopSymbol] = codeA.managerCount[codeA.stopSymbol];

					// Apart from start and stop the table is empty, so the character keeps its own
					// code as key and the data is returned unchanged.
					this.managerCount[originalData[0]] = codeA.managerCount[originalData[0]];
					pattern = codeA.managerCount[originalData[0]];
					value = (value + pattern.Value) % 103;
					char checkSymbol = codeA.GetSymbolByValue(value);

					// CorrectChecksum picks a key for the checksum pattern that clashes with no
					// entry. For "A" the value-33 key '!' is free, so the offset is 0.
					char newCheckSymbol = this.CorrectChecksum((char)value);
					this.checksumOffcetValue = newCheckSymbol - value;
					this.managerCount[newCheckSymbol] = codeA.managerCount[checkSymbol];

					return originalData;
				}
				else
				{
					// Follows the same steps as the set A branch, using B's start value 104, B's
					// patterns and B's GetSymbolByValue.
					value = 104;

					this.startSymbol = codeB.startSymbol;
					this.managerCount[codeB.startSymbol] = codeB.managerCount[codeB.startSymbol];

					this.stopSymbol = codeB.stopSymbol;
					this.managerCount[codeB.stopSymbol] = codeB.managerCount[codeB.stopSymbol];

					this.managerCount[originalData[0]] = codeB.managerCount[originalData[0]];
					pattern = codeB.managerCount[originalData[0]];
					value = (value + pattern.Value) % 103;
					char checkSymbol = codeB.GetSymbolByValue(value);

					char newCheckSymbol = this.CorrectChecksum((char)value);
					this.checksumOffcetValue = newCheckSymbol - value;
					this.managerCount[newCheckSymbol] = codeB.managerCount[checkSymbol];

					return originalData;
				}
			}
			else
			{
				// currentCodeSet stays "" only until the first pass picks a start set. length
				// counts the input characters consumed, and multiplier is the 1-based weight of
				// the next output symbol.
				string currentCodeSet = "";
				int length = 0;
				int multiplier = 1;

				StringBuilder dataToEncodeBuilder = new StringBuilder();

				while (length < originalData.Length)
				{
					if (currentCodeSet == "")
					{
						// Start sets are chosen in this order: C for two leading digits, then B if
						// both first characters fit B, then A if both fit A, then B or A by the
						// first character alone. Reading originalData[1] is sound here because
						// this branch only handles two or more characters.
						if (char.IsDigit(originalData[0]) && char.IsDigit(originalData[1]))
						{
							currentCodeSet = "C";

							value = 105;

							this.startSymbol = codeC.startSymbol;
							this.managerCount[codeC.startSymbol] = codeC.managerCount[codeC.startSymbol];

							// Two digits become one set C symbol keyed by their number, so "42"
							// gives (char)42, and they consume two input characters.
							char value128 = (char)((originalData[0] - '0') * 10 + (originalData[1] - '0'));
							char code128Symbol = this.CorrectChecksum(value128);

							this.managerCount[code128Symbol] = codeC.managerCount[value128];
							dataToEncodeBuilder.Append(code128Symbol);

							length = length + 2;

							pattern = codeC.managerCount[value128];

							value = value + pattern.Value * multiplier;
							multiplier++;
						}
						else if (codeB.allowedSymbols.IndexOf(originalData[0]) != -1 &&
							codeB.allowedSymbols.IndexOf(originalData[1]) != -1)
						{
							currentCodeSet = "B";

							value = 104;

							this.startSymbol = codeB.startSymbol;
							this.managerCount[codeB.startSymbol] = codeB.managerCount[codeB.startSymbol];

							// Each character goes through CorrectChecksum, so a key that already
							// holds a pattern from another set is not overwritten. The chosen key
							// maps to B's pattern for the original character.
							char code128Symbol = this.CorrectChecksum(originalData[0]);
							this.managerCount[code128Symbol] = codeB.managerCount[originalData[0]];
							dataToEncodeBuilder.Append(code128Symbol);

							code128Symbol = this.CorrectChecksum(originalData[1]);
							this.managerCount[code128Symbol] = codeB.managerCount[originalData[1]];
							dataToEncodeBuilder.Append(code128Symbol);

							length = length + 2;

							pattern = codeB.managerCount[originalData[0]];
							value = value + pattern.Value * multiplier;
							multiplier++;

							pattern = codeB.managerCount[originalData[1]];
							value = value + pattern.Value * multiplier;
							multiplier++;
						}
						else if (codeA.allowedSymbols.IndexOf(originalData[0]) != -1 &&
							codeA.allowedSymbols.IndexOf(originalData[1]) != -1)
						{
							currentCodeSet = "A";

							value = 103;

							this.startSymbol = codeA.startSymbol;
							this.managerCount[codeA.startSymbol] = codeA.managerCount[codeA.startSymbol];

							char code128Symbol = this.CorrectChecksum(originalData[0]);
							this.managerCount[code128Symbol] = codeA.managerCount[originalData[0]];
							dataToEncodeBuilder.Append(code128Symbol);

							code128Symbol = this.CorrectChecksum(originalData[1]);
							this.managerCount[code128Symbol] = codeA.managerCount[originalData[1]];
							dataToEncodeBuilder.Append(code128Symbol);

							length = length + 2;

							pattern = codeA.managerCount[originalData[0]];
							value = value + pattern.Value * multiplier;
							multiplier++;

							pattern = codeA.managerCount[originalData[1]];
							value = value + pattern.Value * multiplier;
							multiplier++;
						}
						else if (codeB.allowedSymbols.IndexOf(originalData[0]) != -1)
						{
							currentCodeSet = "B";

							value = 104;

							this.startSymbol = codeB.startSymbol;
							this.managerCount[codeB.startSymbol] = codeB.managerCount[codeB.startSymbol];

							char code128Symbol = this.CorrectChecksum(originalData[0]);
							this.managerCount[code128Symbol] = codeB.managerCount[originalData[0]];

							dataToEncodeBuilder.Append(code128Symbol);
							length = length + 1;

							pattern = codeB.managerCount[originalData[0]];

							value = value + pattern.Value * multiplier;
							multiplier++;
						}
						else
						{
							currentCodeSet = "A";

							value = 103;

							this.startSymbol = codeA.startSymbol;
							this.managerCount[codeA.startSymbol] = codeA.managerCount[codeA.startSymbol];

							char code128Symbol = this.CorrectChecksum(originalData[0]);
							this.managerCount[code128Symbol] = codeA.managerCount[originalData[0]];
							dataToEncodeBuilder.Append(code128Symbol);
							length = length + 1;

							pattern = codeA.managerCount[originalData[0]];

							value = value + pattern.Value * multiplier;
							multiplier++;
						}

						// The first pass ends here; later passes run the block for whichever set
						// is current.
						continue;
					}

					if (currentCodeSet == "A")
					{
						// Counts the run of digits that starts at the current position; four or
						// more switch to set C.
						int charCount = 0;
						for (int i = 0; i < originalData.Length - length; i++)
						{
							if (!char.IsDigit(originalData[length + i])) break;
							charCount++;
						}

						// The switch consumes no input and has no continue, so the C block below
						// encodes the first digit pair in this same pass.
						if (charCount >= 4)
						{
							currentCodeSet = "C";
							dataToEncodeBuilder.Append(PdfCode128ABarcode.codeSetCMode);

							this.managerCount[PdfCode128ABarcode.codeSetCMode] = codeA.managerCount[PdfCode128ABarcode.codeSetCMode];
							pattern = codeA.managerCount[PdfCode128ABarcode.codeSetCMode];
							value = value + pattern.Value * multiplier;
							multiplier++;
						}
						else if (codeA.allowedSymbols.IndexOf(originalData[length]) != -1)
						{
							char code128Symbol = this.CorrectChecksum(originalData[length]);

							dataToEncodeBuilder.Append(code128Symbol);

							this.managerCount[code128Symbol] = codeA.managerCount[originalData[length]];
							pattern = codeA.managerCount[originalData[length]];
							value = value + pattern.Value * multiplier;
							multiplier++; ;
							length++;
						}
						else if (codeB.allowedSymbols.IndexOf(originalData[length]) != -1)
						{
							// Two characters in a row that need B latch to B with 'û', and
							// continue lets the B block encode them on the next pass. A lone one
							// is shifted with 'ô' instead, taking B's pattern while the set stays
							// A.
							if (length + 1 < originalData.Length)
							{
								if (codeB.allowedSymbols.IndexOf(originalData[length]) != -1 &&
									codeB.allowedSymbols.IndexOf(originalData[length + 1]) != -1)
								{
									currentCodeSet = "B";
									dataToEncodeBuilder.Append(PdfCode128ABarcode.codeSetBMode);
									this.managerCount[PdfCode128ABarcode.codeSetBMode] = codeA.managerCount[PdfCode128ABarcode.codeSetBMode];
									pattern = codeA.managerCount[PdfCode128ABarcode.codeSetBMode];
									value = value + pattern.Value * multiplier;
									multiplier++;
									continue;
								}
							}

							dataToEncodeBuilder.Append(PdfCode128ABarcode.codeSetSwitchMode);
							this.managerCount[PdfCode128ABarcode.codeSetSwitchMode] = codeA.managerCount[PdfCode128ABarcode.codeSetSwitchMode];
							// The shift symbol and the shifted character take consecutive weights.
							// length advances by one because only one input character is used.
							char code128Symbol = this.CorrectChecksum(originalData[length]);
							dataToEncodeBuilder.Append(code128Symbol);
							this.managerCount[code128Symbol] = codeB.managerCount[originalData[length]];
							pattern = codeA.managerCount[PdfCode128ABarcode.codeSetSwitchMode];
							value = value + pattern.Value * multiplier;
							multiplier++;
							pattern = codeB.managerCount[originalData[length]];
							value = value + pattern.Value * multiplier;
							multiplier++;
							length++;
						}

					}

					if (currentCodeSet == "B")
					{
						// Mirrors the A block with the roles of A and B swapped.
						int charCount = 0;

						for (int i = 0; i < originalData.Length - length; i++)
						{
							if (!char.IsDigit(originalData[length + i])) break;
							charCount++;
						}

						if (charCount >= 4)
						{
							currentCodeSet = "C";
							dataToEncodeBuilder.Append(PdfCode128ABarcode.codeSetCMode);
							this.managerCount[PdfCode128ABarcode.codeSetCMode] = codeB.managerCount[PdfCode128ABarcode.codeSetCMode];
							pattern = codeB.managerCount[PdfCode128ABarcode.codeSetCMode];
							value = value + pattern.Value * multiplier;
							multiplier++;
						}
						else if (codeB.allowedSymbols.IndexOf(originalData[length]) != -1)
						{
							char code128Symbol = this.CorrectChecksum(originalData[length]);
							dataToEncodeBuilder.Append(code128Symbol);
							this.managerCount[code128Symbol] = codeB.managerCount[originalData[length]];
							pattern = codeB.managerCount[originalData[length]];
							value = value + pattern.Value * multiplier;
							multiplier++; ;
							length++;
						}
						else if (codeA.allowedSymbols.IndexOf(originalData[length]) != -1)
						{
							if (length + 1 < originalData.Length)
							{
								if (codeA.allowedSymbols.IndexOf(originalData[length]) != -1 &&
									codeA.allowedSymbols.IndexOf(originalData[length + 1]) != -1)
								{
									currentCodeSet = "A";
									// 'ú' latches from B to A, using the pattern codeB stores
									// under that key. A single A character is instead shifted with
									// 'ô', as in the A block.
									dataToEncodeBuilder.Append('ú');
									this.managerCount['ú'] = codeB.managerCount['ú'];
									pattern = codeB.managerCount['ú'];
									value = value + pattern.Value * multiplier;
									multiplier++;
									continue;
								}
							}

							dataToEncodeBuilder.Append(PdfCode128ABarcode.codeSetSwitchMode);
							this.managerCount[PdfCode128ABarcode.codeSetSwitchMode] = codeB.managerCount[PdfCode128ABarcode.codeSetSwitchMode];
							char code128Symbol = this.CorrectChecksum(originalData[length]);
							dataToEncodeBuilder.Append(code128Symbol);
							this.managerCount[code128Symbol] = codeA.managerCount[originalData[length]];
							pattern = codeB.managerCount[PdfCode128ABarcode.codeSetSwitchMode];
							value = value + pattern.Value * multiplier;
							multiplier++;
							pattern = codeA.managerCount[originalData[length]];
							value = value + pattern.Value * multiplier;
							multiplier++;
							length++;
						}

					}

					if (currentCodeSet == "C")
					{
						// The set stays C while two digits remain, each pair becoming one symbol.
						if (length + 1 < originalData.Length &&
							char.IsDigit(originalData[length]) &&
							char.IsDigit(originalData[length + 1]))
						{
							char value128 = (char)((originalData[length] - '0') * 10 + (originalData[length + 1] - '0'));
							char code128Symbol = this.CorrectChecksum(value128);
							this.managerCount[code128Symbol] = codeC.managerCount[value128];
							dataToEncodeBuilder.Append(code128Symbol);
							length = length + 2;
							pattern = codeC.managerCount[value128];
							value = value + pattern.Value * multiplier;
							multiplier++;
							continue;
						}
						else
						{
							// When the pair test fails, the set switches to B if the next two
							// characters fit B, otherwise to A, and continue lets that set's block
							// encode them.
							if (length + 1 < originalData.Length &&
								codeB.allowedSymbols.IndexOf(originalData[length]) != -1 &&
								codeB.allowedSymbols.IndexOf(originalData[length + 1]) != -1)
							{
								currentCodeSet = "B";
								dataToEncodeBuilder.Append(PdfCode128ABarcode.codeSetBMode);
								this.managerCount[PdfCode128ABarcode.codeSetBMode] = codeC.managerCount[PdfCode128ABarcode.codeSetBMode];
								pattern = codeC.managerCount[PdfCode128ABarcode.codeSetBMode];
								value = value + pattern.Value * multiplier;
								multiplier++;
								continue;
							}
							else if (length + 1 < originalData.Length &&
								codeA.allowedSymbols.IndexOf(originalData[length]) != -1 &&
								codeA.allowedSymbols.IndexOf(originalData[length]) != -1)
							{
								currentCodeSet = "A";
								dataToEncodeBuilder.Append('ú');
								this.managerCount['ú'] = codeC.managerCount['ú'];
								pattern = codeC.managerCount['ú'];
								value = value + pattern.Value * multiplier;
								multiplier++;
								continue;
							}
						}

						// Reached for a last single character, such as the trailing 5 of "12345".
						// The set becomes B if B accepts the character, otherwise A, and the next
						// pass encodes it in that set.
						if (codeB.allowedSymbols.IndexOf(originalData[length]) != -1)
						{
							currentCodeSet = "B";
							dataToEncodeBuilder.Append(PdfCode128ABarcode.codeSetBMode);
							this.managerCount[PdfCode128ABarcode.codeSetBMode] = codeC.managerCount[PdfCode128ABarcode.codeSetBMode];
							pattern = codeC.managerCount[PdfCode128ABarcode.codeSetBMode];
							value = value + pattern.Value * multiplier;
							multiplier++;
						}
						else
						{
							currentCodeSet = "A";
							dataToEncodeBuilder.Append('ú');
							this.managerCount['ú'] = codeC.managerCount['ú'];
							pattern = codeC.managerCount['ú'];
							value = value + pattern.Value * multiplier;
							multiplier++;
						}
					}
				}

				// The running sum already holds the start value and every weighted symbol, so it
				// is reduced only once. The pattern is taken from codeA by value, since in Code
				// 128 a value selects the same pattern in every set.
				value = value % 103;

				char checkSymbol = codeA.GetSymbolByValue(value);
				char newCheckSymbol = this.CorrectChecksum((char)value);
				// The distance between the free key and the value is saved so that
				// GetCheckSumSymbols can find this entry again.
				this.checksumOffcetValue = newCheckSymbol - value;
				this.managerCount[newCheckSymbol] = codeA.managerCount[checkSymbol];

				// The stop symbol is added to the table after all data keys and is not part of the
				// returned string.
				this.stopSymbol = codeA.stopSymbol;
				this.managerCount[codeA.stopSymbol] = codeA.managerCount[codeA.stopSymbol];

				return dataToEncodeBuilder.ToString();
			}
		}

		/// <summary>
		/// Gets a symbol key that is not used yet in the pattern table, adding 256 to the code until it is free.
		/// </summary>
		/// <param name="lastVariable">Original symbol code</param>
		/// <returns>Unused symbol code</returns>
		private char CorrectChecksum(char lastVariable)
		{
			// Adds 256 until the key is free. If 'A' (65) already holds a pattern, the next 'A'
			// gets key 321 and a third gets 577, and each key keeps the pattern assigned to it.
			while (this.managerCount.ContainsKey(lastVariable))
			{
				lastVariable = (char)(lastVariable + 256);
			}

			return lastVariable;
		}
	}
}
