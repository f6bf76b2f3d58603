/*
 * Holds the fixed-layout fields of one font table and fills them from a stream in ListWindow.
 * ListWindow notes the stream position, optionally checks that the given length fits in the
 * stream, then assigns each field in a set order from a static OtfTable helper picked by the
 * field's type. The table's isValid flag is passed by ref to every helper call. All properties are
 * plain pass-throughs to the fields, so any value set through them after parsing replaces the
 * parsed one.
 */
using System.ComponentModel;
using System.IO;

namespace Mivoza.Pdf.Graphics.Fonts.Otf
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class OtfHeadTable : OtfTable
	{
		internal OtfHeadTable()
		{
			// The tag value is fixed for this table class; the constructor is internal, so other
			// code in the assembly builds instances, as ListWindow does.
			this.tag = 1751474532U;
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

		internal double UpdatePage
		{
			get
			{
				return this.generatorSet;
			}
			set
			{
				this.generatorSet = value;
			}
		}

		internal uint RegisterMenuItem
		{
			get
			{
				return this.fontLength;
			}
			set
			{
				this.fontLength = value;
			}
		}

		internal uint ResolvePage
		{
			get
			{
				return this.previousManager;
			}
			set
			{
				this.previousManager = value;
			}
		}

		internal ushort EnableBitmap
		{
			get
			{
				return this.childOptions;
			}
			set
			{
				this.childOptions = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public ushort UnitsPerEm
		{
			get
			{
				return this.nameEnabled;
			}
			set
			{
				this.nameEnabled = value;
			}
		}

		internal double DisposeAction
		{
			get
			{
				return this.userDataCount;
			}
			set
			{
				this.userDataCount = value;
			}
		}

		internal double DisposeVector
		{
			get
			{
				return this.cancelMap;
			}
			set
			{
				this.cancelMap = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public short XMin
		{
			get
			{
				return this.parentLog;
			}
			set
			{
				this.parentLog = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public short YMin
		{
			get
			{
				return this.messageHeader;
			}
			set
			{
				this.messageHeader = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public short XMax
		{
			get
			{
				return this.userDataSet;
			}
			set
			{
				this.userDataSet = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public short YMax
		{
			get
			{
				return this.keywordsList;
			}
			set
			{
				this.keywordsList = value;
			}
		}

		internal ushort JoinDisk
		{
			get
			{
				return this.reasonInitialized;
			}
			set
			{
				this.reasonInitialized = value;
			}
		}

		internal ushort ProcessMenu
		{
			get
			{
				return this.firstUserData;
			}
			set
			{
				this.firstUserData = value;
			}
		}

		internal short ReplaceVector
		{
			get
			{
				return this.valuesToken;
			}
			set
			{
				this.valuesToken = value;
			}
		}

		internal short LoadTextFile
		{
			get
			{
				return this.parentCategory;
			}
			set
			{
				this.parentCategory = value;
			}
		}

		internal short CopyNetwork
		{
			get
			{
				return this.cancelHeader;
			}
			set
			{
				this.cancelHeader = value;
			}
		}

		/// <summary>
		/// Builds a table from the stream's current position; valuesPosition is the table's byte
		/// length, and 0 means the length is unknown and not checked.
		/// </summary>
		internal static OtfHeadTable ListWindow(Stream lastVariable, uint valuesPosition)
		{
			long position = lastVariable.Position;
			OtfHeadTable otfHeadTable = new OtfHeadTable();
			// Fails the table when it would run past the end of the stream: for position 100,
			// length 54 and a 150-byte stream, 154 > 150 gives false. The check is done once,
			// before any helper runs.
			if (valuesPosition > 0U)
			{
				otfHeadTable.IsValid = (position + (long)((ulong)valuesPosition) <= lastVariable.Length);
			}
			// Each helper takes the same stream and the isValid flag by ref, so the call order
			// alone decides which value lands in which field; reordering or dropping a call shifts
			// every later field.
			otfHeadTable.lastVariable = OtfTable.DisposeBitmap(lastVariable, ref otfHeadTable.isValid);
			otfHeadTable.valuesPosition = OtfTable.DisposeBitmap(lastVariable, ref otfHeadTable.isValid);
			otfHeadTable.generatorSet = OtfTable.ExtractOptions(lastVariable, ref otfHeadTable.isValid);
			otfHeadTable.fontLength = OtfTable.SortToolbox(lastVariable, ref otfHeadTable.isValid);
			otfHeadTable.previousManager = OtfTable.SortToolbox(lastVariable, ref otfHeadTable.isValid);
			otfHeadTable.childOptions = OtfTable.DisposeBitmap(lastVariable, ref otfHeadTable.isValid);
			otfHeadTable.nameEnabled = OtfTable.DisposeBitmap(lastVariable, ref otfHeadTable.isValid);
			// These four uint values are kept only in locals and not stored on the table, but the
			// calls still happen between nameEnabled and parentLog, so the fields after them keep
			// their place in the sequence.
			uint disposeToolbar = OtfTable.SortToolbox(lastVariable, ref otfHeadTable.isValid);
			uint disconnectToolbar = OtfTable.SortToolbox(lastVariable, ref otfHeadTable.isValid);
			uint buildDirectory = OtfTable.SortToolbox(lastVariable, ref otfHeadTable.isValid);
			uint traceManager = OtfTable.SortToolbox(lastVariable, ref otfHeadTable.isValid);
			// The four signed values from DisposeBookmark are exposed publicly as XMin, YMin, XMax
			// and YMax, in that order.
			otfHeadTable.parentLog = OtfTable.DisposeBookmark(lastVariable, ref otfHeadTable.isValid);
			otfHeadTable.messageHeader = OtfTable.DisposeBookmark(lastVariable, ref otfHeadTable.isValid);
			otfHeadTable.userDataSet = OtfTable.DisposeBookmark(lastVariable, ref otfHeadTable.isValid);
			otfHeadTable.keywordsList = OtfTable.DisposeBookmark(lastVariable, ref otfHeadTable.isValid);
			otfHeadTable.reasonInitialized = OtfTable.DisposeBitmap(lastVariable, ref otfHeadTable.isValid);
			otfHeadTable.firstUserData = OtfTable.DisposeBitmap(lastVariable, ref otfHeadTable.isValid);
			otfHeadTable.valuesToken = OtfTable.DisposeBookmark(lastVariable, ref otfHeadTable.isValid);
			otfHeadTable.parentCategory = OtfTable.DisposeBookmark(lastVariable, ref otfHeadTable.isValid);
			otfHeadTable.cancelHeader = OtfTable.DisposeBookmark(lastVariable, ref otfHeadTable.isValid);
			return otfHeadTable;
		}

		private ushort lastVariable;

		private ushort valuesPosition;

		private double generatorSet;

		private uint fontLength;

		private uint previousManager;

		private ushort childOptions;

		private ushort nameEnabled;

		/// <summary>
		/// userDataCount and cancelMap are not assigned in ListWindow and stay 0 unless set through
		/// DisposeAction or DisposeVector.
		/// </summary>
		private double userDataCount;

		private double cancelMap;

		private short parentLog;

		private short messageHeader;

		private short userDataSet;

		private short keywordsList;

		private ushort reasonInitialized;

		private ushort firstUserData;

		private short valuesToken;

		private short parentCategory;

		private short cancelHeader;
	}
}
