using System.ComponentModel;
using Mivoza;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Stands in for an indirect object, such as a stream /Length, whose value is written after the
	/// object that refers to it.
	/// </summary>
	internal class IndirectObjectContainer : PdfCosObject, IIndirectObject
	{
		// Fields
		private PdfCosObject lastVariable;
		/// <summary>
		/// Object number assigned to the wrapped object.
		/// </summary>
		private long valuesPosition;
		private long variableCache;
		/// <summary>
		/// Id of the save pass that assigned the number. It is used so one pass numbers the object
		/// only once.
		/// </summary>
		private int variableLength;
		private int userDataID;
		/// <summary>
		/// Separate id tracking ProcessObject, which reports true only on the first call of each
		/// pass.
		/// </summary>
		private int categoryDisposed;

		// Methods
		internal IndirectObjectContainer(PdfCosObject lastVariable)
		{
			this.wrapperInstance = PdfCosObjectType.CosContainer;
			this.lastVariable = lastVariable;
		}

		internal long PublishDirectory(PdfSaveContext lastVariable, long valuesPosition)
		{
			if (lastVariable.SaveId != this.variableLength)
			{
				this.variableLength = lastVariable.SaveId;
				// The post-increment stores the old number and hands the next free number back to
				// the caller.
				this.valuesPosition = valuesPosition++;
			}
			return valuesPosition;
		}

		public bool ProcessObject(object saveContext)
		{
			PdfSaveContext context = saveContext as PdfSaveContext;
			bool channelType = this.categoryDisposed != context.SaveId;
			this.categoryDisposed = context.SaveId;
			return channelType;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public long AssignObjectNumber(object saveContext, long objectNumber)
		{
			return this.PublishDirectory(saveContext as PdfSaveContext, objectNumber);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public long AssignObjectNumberNoCheck(object saveContext, long objectNumber)
		{
			this.variableLength = (saveContext as PdfSaveContext).SaveId;
			this.valuesPosition = objectNumber;
			return ((objectNumber += 1L));
		}

		/// <summary>
		/// Writes the object at most once per save pass. The start offset goes into the
		/// cross-reference table before the header is written.
		/// </summary>
		internal override void Save(PdfSaveContext saveContext, long objectNumber)
		{
			if (saveContext.SaveId != this.userDataID)
			{
				this.userDataID = saveContext.SaveId;
				saveContext.ObjectOffsets[this.valuesPosition] = saveContext.Stream.Position;
				PdfTokenWriter.WriteIntegers(saveContext.Stream, new long[] { this.valuesPosition });
				saveContext.Stream.Write(containerHeader, 0, optionsHeader);
				// The wrapped object is written inside the object's header and trailer using this
				// object's number.
				this.ToggleSelection.Save(saveContext, this.valuesPosition);
				saveContext.Stream.Write(activeVariable, 0, wrapperInitialized);
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void Write(object saveContext, long objectNumber)
		{
			this.Save(saveContext as PdfSaveContext, objectNumber);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void WriteNoCheck(object saveContext, long objectNumber)
		{
			this.Save(saveContext as PdfSaveContext, objectNumber);
		}

		// Properties
		internal PdfCosObject ToggleSelection
		{
			get
			{
				return this.lastVariable;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public long Number
		{
			get
			{
				return this.ExtractDeployment;
			}
			// The setter ignores assignments, so the number can change only through
			// ExtractDeployment or the assign methods.
			set
			{
			}
		}

		internal long ExtractDeployment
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

		internal long ListResource
		{
			get
			{
				return this.variableCache;
			}
			set
			{
				this.variableCache = value;
			}
		}
	}
}
