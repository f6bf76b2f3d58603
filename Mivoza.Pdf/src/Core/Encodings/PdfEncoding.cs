/*
 * Builds PDF text encodings from a binary table stream, from a CMap or encoding name, or from an
 * encoding dictionary with /Differences. It also defines the virtual mapping operations that
 * concrete encodings override. CreateEncoding reads a name line and then 4-byte records into a
 * CMapTableEncoding. CloseActivator resolves names through SortPciture, then lays /Differences
 * entries over the chosen encoding through AllocateAspect.
 */
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

using System.IO;

using Path = System.IO.Path;
using Stream = System.IO.Stream;

namespace Mivoza.Pdf.Core.Encodings
{
	public class PdfEncoding
	{
		// Fields
		private string attachFormats;
		protected bool isVertical;

		// Methods
		public PdfEncoding()
		{
		}

		public static PdfEncoding CreateEncoding(string path)
		{
			// The file is closed once the stream overload has returned its encoding.
			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				return CreateEncoding(stream);
			}
		}

		public static PdfEncoding CreateEncoding(Stream stream)
		{
			// The stream contents only fill this table; the result is a CMapTableEncoding whatever
			// name the first line holds.
			CMapTableEncoding encoding = new CMapTableEncoding();
			// The buffer starts at 32 bytes and grows when the first line is longer.
			byte[] buffer = new byte[0x20];
			int count = 0;
			int num2 = stream.ReadByte();
			// The first line, up to a line feed, names the encoding. End of stream before a line
			// feed also ends the line, because ReadByte then returns -1.
			while (num2 != 10 && num2 != -1)
			{
				if (count == buffer.Length)
				{
					System.Array.Resize(ref buffer, buffer.Length * 2);
				}
				buffer[count++] = (byte)num2;
				num2 = stream.ReadByte();
			}
			encoding.DeployClient = WinAnsiEncoding.DeployMenuItem.DisconnectServer(buffer, 0, count - 1);
			int vIndex = 0;
			int num4 = 0;
			// Each record is two big-endian 16-bit values, a code and then a character, so bytes
			// 00 41 00 61 map code 65 to "a". The loop stops as soon as Read returns other than 4,
			// so a trailing partial record is ignored.
			while (stream.Read(buffer, 0, 4) == 4)
			{
				vIndex = (buffer[0] * 0x100) + buffer[1];
				num4 = (buffer[2] * 0x100) + buffer[3];
				encoding.AllocateAspect(vIndex, ((char)num4).ToString());
			}
			return encoding;
		}

		/// <summary>
		/// Maps a CMap or encoding name to an encoding. Unknown names and /WinAnsiEncoding keep the
		/// WinAnsiEncoding default.
		/// </summary>
		internal static PdfEncoding SortPciture(string lastVariable)
		{
			PdfEncoding encoding = new WinAnsiEncoding();
			switch (lastVariable)
			{
				case "/Identity-H":
				case "/UniJIS-UCS2-H":
				case "/UniJIS-UTF16-H":
				case "/UniKS-UCS2-H":
				case "/UniKS-UTF16-H":
				case "/UniCNS-UCS2-H":
				case "/UniCNS-UTF16-H":
				case "/UniGB-UCS2-H":
				case "/UniGB-UTF16-H":
					encoding = new IdentityEncoding(false);
					break;

				case "/Identity-V":
					encoding = new IdentityEncoding(true);
					break;

				case "/MacRomanEncoding":
					encoding = new MacRomanEncoding();
					break;

				case "/WinAnsiEncoding":
					break;
			}
			return encoding;
		}

		internal static PdfEncoding CloseActivator(PdfCosObject lastVariable)
		{
			// Any object that is neither a name nor a dictionary, including null, keeps this
			// WinAnsiEncoding default.
			PdfEncoding encoding = new WinAnsiEncoding();
			PdfCosName name = lastVariable as PdfCosName;
			if (name != null)
			{
				encoding = SortPciture(name.Value);
			}
			else
			{
				PdfCosDictionary dictionary = lastVariable as PdfCosDictionary;
				if (dictionary != null)
				{
					name = dictionary[PdfNames.BaseEncoding] as PdfCosName;
					if (name != null)
					{
						encoding = SortPciture(name.Value);
					}
					PdfCosArray array = dictionary[PdfNames.Differences] as PdfCosArray;
					if (array != null)
					{
						// In /Differences, a number sets the next code and each following name
						// takes that code, with num advancing by one after each name.
						int num = 0;
						int num2 = 0;
						while (num2 < array.Length)
						{
							PdfCosNumber number = array[num2] as PdfCosNumber;
							if (number != null)
							{
								// A number only resets the code and does not advance it, so [32
								// /space /exclam] gives 32 to space and 33 to exclam.
								num = (int)number.Value;
							}
							name = array[num2] as PdfCosName;
							if (name != null)
							{
								// Substring(1) drops the leading slash before the glyph lookup; a
								// bare "/" maps nothing but still uses up a code.
								if (name.Value.Length > 1)
								{
									char ch = (char)PdfAdobeGlyphList.LookupGlyphCode(name.Value.Substring(1));
									encoding.AllocateAspect(num, ch.ToString());
								}
								num++;
							}
							num2++;
						}
					}
				}
			}
			return encoding;
		}

		/// <summary>
		/// These base versions map nothing: no-op, -1, null, 0 or true, until a subclass overrides
		/// them.
		/// </summary>
		internal virtual void AllocateAspect(int lastVariable, string valuesPosition)
		{
		}

		internal virtual int ChangePlugin(char lastVariable)
		{
			return -1;
		}

		internal virtual char[] JoinSymbol(int lastVariable)
		{
			return null;
		}

		internal virtual byte[] SortConnection(string lastVariable)
		{
			return null;
		}

		internal virtual int SortConnection(string lastVariable, byte[] valuesPosition, int variableCache)
		{
			return 0;
		}

		internal string DisconnectServer(byte[] lastVariable)
		{
			if (lastVariable == null)
			{
				return null;
			}
			// A non-null array is decoded whole through the ranged overload.
			return this.DisconnectServer(lastVariable, 0, lastVariable.Length);
		}

		internal virtual string DisconnectServer(byte[] lastVariable, int valuesPosition, int variableCache)
		{
			return null;
		}

		internal virtual bool ShowServer(string lastVariable)
		{
			return true;
		}

		/// <summary>
		/// Returns true if any character is above 0xFF and so does not fit in one byte; null or
		/// empty strings give false.
		/// </summary>
		internal static bool PrintLine(string lastVariable)
		{
			if (lastVariable == null)
			{
				return false;
			}
			int index = 0;
			while (index < lastVariable.Length)
			{
				if (lastVariable[index] > '\x00ff')
				{
					return true;
				}
				index++;
			}
			return false;
		}

		// Properties
		internal string DeployClient
		{
			get
			{
				return this.attachFormats;
			}
			set
			{
				this.attachFormats = value;
			}
		}

		/// <summary>
		/// Reports the protected isVertical flag, which subclasses can set.
		/// </summary>
		internal bool FormatDrive
		{
			get
			{
				return this.isVertical;
			}
		}
	}
}
