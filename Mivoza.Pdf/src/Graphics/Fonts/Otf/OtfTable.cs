using System.ComponentModel;
using System.IO;

namespace Mivoza.Pdf.Graphics.Fonts.Otf
{
	/// <summary>
	/// Base of the font table readers. Values are read big-endian as the OpenType format stores
	/// them; a read past the end of the stream returns 0 and clears the validity flag passed in,
	/// so a truncated table is reported rather than thrown.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class OtfTable
	{
		internal uint tag;

		internal bool isValid = true;

		internal byte[] tableData;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool IsValid
		{
			get
			{
				return this.isValid;
			}
			set
			{
				this.isValid = value;
			}
		}

		/// <summary>
		/// The raw bytes of a table kept as read (glyf, CFF).
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public byte[] TableData
		{
			get
			{
				return this.tableData;
			}
		}

		private static int ReadBytes(Stream stream, byte[] buffer, int count, ref bool isValid)
		{
			int read = 0;
			while (read < count)
			{
				int n = stream.Read(buffer, read, count - read);
				if (n <= 0)
				{
					break;
				}
				read += n;
			}
			if (read < count)
			{
				isValid = false;
				for (int i = read; i < count; i++)
				{
					buffer[i] = 0;
				}
			}
			return read;
		}

		/// <summary>
		/// Reads an unsigned 32-bit value.
		/// </summary>
		internal static uint SortToolbox(Stream stream, ref bool isValid)
		{
			byte[] buffer = new byte[4];
			ReadBytes(stream, buffer, 4, ref isValid);
			return (uint)(buffer[0] << 24 | buffer[1] << 16 | buffer[2] << 8 | buffer[3]);
		}

		/// <summary>
		/// Reads one byte.
		/// </summary>
		internal static byte EnableBuilder(Stream stream, ref bool isValid)
		{
			byte[] buffer = new byte[1];
			ReadBytes(stream, buffer, 1, ref isValid);
			return buffer[0];
		}

		/// <summary>
		/// Fills the array with bytes.
		/// </summary>
		internal static void EditWindow(Stream stream, byte[] values, ref bool isValid)
		{
			ReadBytes(stream, values, values.Length, ref isValid);
		}

		/// <summary>
		/// Reads an unsigned 16-bit value.
		/// </summary>
		internal static ushort DisposeBitmap(Stream stream, ref bool isValid)
		{
			byte[] buffer = new byte[2];
			ReadBytes(stream, buffer, 2, ref isValid);
			return (ushort)(buffer[0] << 8 | buffer[1]);
		}

		/// <summary>
		/// Reads a signed 16-bit value.
		/// </summary>
		internal static short DisposeBookmark(Stream stream, ref bool isValid)
		{
			return unchecked((short)DisposeBitmap(stream, ref isValid));
		}

		/// <summary>
		/// Reads a 16.16 fixed-point value.
		/// </summary>
		internal static double ExtractOptions(Stream stream, ref bool isValid)
		{
			int value = unchecked((int)SortToolbox(stream, ref isValid));
			return value / 65536.0;
		}

		/// <summary>
		/// Reads a 2.14 fixed-point value.
		/// </summary>
		internal static double DetachDeployment(Stream stream, ref bool isValid)
		{
			return DisposeBookmark(stream, ref isValid) / 16384.0;
		}

		/// <summary>
		/// Fills the array with unsigned 16-bit values.
		/// </summary>
		internal static void DisableAssistant(Stream stream, ushort[] values, ref bool isValid)
		{
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = DisposeBitmap(stream, ref isValid);
			}
		}

		/// <summary>
		/// Fills the array with unsigned 32-bit values.
		/// </summary>
		internal static void NavigateNetwork(Stream stream, uint[] values, ref bool isValid)
		{
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = SortToolbox(stream, ref isValid);
			}
		}

		internal static short ReadShort(Stream stream, ref bool isValid)
		{
			return DisposeBookmark(stream, ref isValid);
		}

		internal static ushort ReadUShort(Stream stream, ref bool isValid)
		{
			return DisposeBitmap(stream, ref isValid);
		}

		internal static void ReadUShortArray(Stream stream, ushort[] values, ref bool isValid)
		{
			DisableAssistant(stream, values, ref isValid);
		}

		/// <summary>
		/// Reads a four-character tag as a big-endian 32-bit value.
		/// </summary>
		internal static uint ReadTag(Stream stream, ref bool isValid)
		{
			return SortToolbox(stream, ref isValid);
		}
	}
}
