/*
 * Holds one font table's signed and unsigned fields, read in a fixed order by ListWindow, plus a
 * divisor given at construction. Each raw value can be read as is, and several also have a
 * companion getter that rescales it to a 1000-unit scale by integer division with that divisor.
 * ListWindow passes its divisor to the constructor before reading any field, so the scaled getters
 * work on the parsed table. Every helper call shares the stream and the table's isValid flag by
 * ref.
 */
using System.ComponentModel;
using System.IO;

namespace Mivoza.Pdf.Graphics.Fonts.Otf
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class OtfHheaTable : OtfTable
	{
		/// <summary>
		/// lastVariable becomes the divisor for every scaled getter; with 0, those getters throw
		/// DivideByZeroException, while the raw properties still work.
		/// </summary>
		internal OtfHheaTable(int lastVariable)
		{
			this.tag = 1751672161U;
			this.nameEnabled = lastVariable;
		}

		internal ushort DisposeLine
		{
			get
			{
				return this.lastVariable;
			}
			set
			{
				this.lastVariable = value;
			}
		}

		internal ushort AddDisk
		{
			get
			{
				return this.valuesPosition;
			}
			set
			{
				this.valuesPosition = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public short Ascender
		{
			get
			{
				return this.lineMap;
			}
			set
			{
				this.lineMap = value;
			}
		}

		/// <summary>
		/// Casting to int before multiplying keeps the product from overflowing a short; the
		/// division truncates toward zero, so 1900 with a divisor of 2048 gives 1900000 / 2048 =
		/// 927, not 928.
		/// </summary>
		internal int EditDevice
		{
			get
			{
				return (int)this.lineMap * 1000 / this.nameEnabled;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public short Descender
		{
			get
			{
				return this.rootCategory;
			}
			set
			{
				this.rootCategory = value;
			}
		}

		/// <summary>
		/// Negative values truncate toward zero as well: -500 with a divisor of 2048 gives -244.
		/// </summary>
		internal int DetachEditor
		{
			get
			{
				return (int)this.rootCategory * 1000 / this.nameEnabled;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public short LineGap
		{
			get
			{
				return this.querySet;
			}
			set
			{
				this.querySet = value;
			}
		}

		internal int SortFunction
		{
			get
			{
				return (int)this.querySet * 1000 / this.nameEnabled;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public ushort AdvanceWidthMax
		{
			get
			{
				return this.cancelSet;
			}
			set
			{
				this.cancelSet = value;
			}
		}

		/// <summary>
		/// The source value is unsigned, so the result is never negative; at most 65535 * 1000
		/// still fits in an int.
		/// </summary>
		internal int DetachDockingPane
		{
			get
			{
				return (int)this.cancelSet * 1000 / this.nameEnabled;
			}
		}

		internal short RebuildPath
		{
			get
			{
				return this.activeAddress;
			}
			set
			{
				this.activeAddress = value;
			}
		}

		internal int QuoteLine
		{
			get
			{
				return (int)this.activeAddress * 1000 / this.nameEnabled;
			}
		}

		internal short BatchBuildCondition
		{
			get
			{
				return this.dataCount;
			}
			set
			{
				this.dataCount = value;
			}
		}

		internal int FindMenu
		{
			get
			{
				return (int)this.dataCount * 1000 / this.nameEnabled;
			}
		}

		internal short UpdateForm
		{
			get
			{
				return this.nextValues;
			}
			set
			{
				this.nextValues = value;
			}
		}

		internal int DetachAspect
		{
			get
			{
				return (int)this.nextValues * 1000 / this.nameEnabled;
			}
		}

		internal short ResolveConnection
		{
			get
			{
				return this.windowMap;
			}
			set
			{
				this.windowMap = value;
			}
		}

		internal short CloseClient
		{
			get
			{
				return this.valuesMap;
			}
			set
			{
				this.valuesMap = value;
			}
		}

		internal short ClearConfig
		{
			get
			{
				return this.nameLength;
			}
			set
			{
				this.nameLength = value;
			}
		}

		internal short ClearGroup
		{
			get
			{
				return this.currentReason;
			}
			set
			{
				this.currentReason = value;
			}
		}

		internal short ToggleDrive
		{
			get
			{
				return this.lineCollection;
			}
			set
			{
				this.lineCollection = value;
			}
		}

		internal short BuildDockingPane
		{
			get
			{
				return this.messageInitialized;
			}
			set
			{
				this.messageInitialized = value;
			}
		}

		internal short ExtractReference
		{
			get
			{
				return this.windowID;
			}
			set
			{
				this.windowID = value;
			}
		}

		internal short SelectProject
		{
			get
			{
				return this.nodeHeader;
			}
			set
			{
				this.nodeHeader = value;
			}
		}

		internal ushort ConnectFunction
		{
			get
			{
				return this.generatorID;
			}
			set
			{
				this.generatorID = value;
			}
		}

		/// <summary>
		/// variableCache goes to the constructor as the divisor of the scaled getters; the other
		/// two arguments follow the same pattern as the other table readers.
		/// </summary>
		internal static OtfHheaTable ListWindow(Stream lastVariable, uint valuesPosition, int variableCache)
		{
			long position = lastVariable.Position;
			OtfHheaTable otfHheaTable = new OtfHheaTable(variableCache);
			// Skipped when valuesPosition is 0; otherwise the table is marked invalid if the
			// stated length runs past the stream's end.
			if (valuesPosition > 0U)
			{
				otfHheaTable.IsValid = (position + (long)((ulong)valuesPosition) <= lastVariable.Length);
			}
			// The order of these calls must match the order of the values in the stream: two
			// ushorts, three shorts, a ushort, eleven shorts and a final ushort.
			otfHheaTable.lastVariable = OtfTable.DisposeBitmap(lastVariable, ref otfHheaTable.isValid);
			otfHheaTable.valuesPosition = OtfTable.DisposeBitmap(lastVariable, ref otfHheaTable.isValid);
			otfHheaTable.lineMap = OtfTable.DisposeBookmark(lastVariable, ref otfHheaTable.isValid);
			otfHheaTable.rootCategory = OtfTable.DisposeBookmark(lastVariable, ref otfHheaTable.isValid);
			otfHheaTable.querySet = OtfTable.DisposeBookmark(lastVariable, ref otfHheaTable.isValid);
			otfHheaTable.cancelSet = OtfTable.DisposeBitmap(lastVariable, ref otfHheaTable.isValid);
			otfHheaTable.activeAddress = OtfTable.DisposeBookmark(lastVariable, ref otfHheaTable.isValid);
			otfHheaTable.dataCount = OtfTable.DisposeBookmark(lastVariable, ref otfHheaTable.isValid);
			otfHheaTable.nextValues = OtfTable.DisposeBookmark(lastVariable, ref otfHheaTable.isValid);
			otfHheaTable.windowMap = OtfTable.DisposeBookmark(lastVariable, ref otfHheaTable.isValid);
			otfHheaTable.valuesMap = OtfTable.DisposeBookmark(lastVariable, ref otfHheaTable.isValid);
			otfHheaTable.nameLength = OtfTable.DisposeBookmark(lastVariable, ref otfHheaTable.isValid);
			otfHheaTable.currentReason = OtfTable.DisposeBookmark(lastVariable, ref otfHheaTable.isValid);
			otfHheaTable.lineCollection = OtfTable.DisposeBookmark(lastVariable, ref otfHheaTable.isValid);
			otfHheaTable.messageInitialized = OtfTable.DisposeBookmark(lastVariable, ref otfHheaTable.isValid);
			otfHheaTable.windowID = OtfTable.DisposeBookmark(lastVariable, ref otfHheaTable.isValid);
			otfHheaTable.nodeHeader = OtfTable.DisposeBookmark(lastVariable, ref otfHheaTable.isValid);
			otfHheaTable.generatorID = OtfTable.DisposeBitmap(lastVariable, ref otfHheaTable.isValid);
			return otfHheaTable;
		}

		/// <summary>
		/// Set only by the constructor; the scaled getters divide by it.
		/// </summary>
		private int nameEnabled;

		private ushort lastVariable;

		private ushort valuesPosition;

		private short lineMap;

		private short rootCategory;

		private short querySet;

		private ushort cancelSet;

		private short activeAddress;

		private short dataCount;

		private short nextValues;

		private short windowMap;

		private short valuesMap;

		private short nameLength;

		private short currentReason;

		private short lineCollection;

		private short messageInitialized;

		private short windowID;

		private short nodeHeader;

		private ushort generatorID;
	}
}
