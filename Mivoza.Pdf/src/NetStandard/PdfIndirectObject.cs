using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Indirect object wrapper: holds one contained object and writes it as "N 0 obj ... endobj".
	/// Number assignment and saving each run at most once per save pass.
	/// </summary>
	internal class PdfIndirectObject : PdfCosObject, IIndirectObject
	{
		private PdfCosObject containedObject;

		/// <summary>
		/// Save pass id seen by AssignNumber; when it matches the context's NavigateStub, the number
		/// is already assigned for this pass.
		/// </summary>
		protected int previousUri;

		/// <summary>
		/// Save pass id seen by Save; kept apart from previousUri so numbering and writing each
		/// guard themselves independently.
		/// </summary>
		protected int optionsLength;

		/// <summary>
		/// Save pass id seen by ProcessObject, so the first call in a pass returns true.
		/// </summary>
		protected int processedUri;

		/// <summary>
		/// Creates new instance of PdfCosIndirectObject class.
		/// </summary>
		/// <param name="containedObject">The object that is contained by indirect object.</param>
		internal PdfIndirectObject(PdfCosObject containedObject)
		{
			this.wrapperInstance = PdfCosObjectType.CosContainer;

			this.containedObject = containedObject;
		}

		#region fields

		private long indirectNumber;

		private long generationNumber;

		#endregion fields

		/// <summary>
		/// Gets contained object.
		/// </summary>
		internal PdfCosObject ContainedObject
		{
			get
			{
				return this.containedObject;
			}
		}

		/// <summary>
		/// Gets or sets object indirect object number.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public long Number
		{
			get
			{
				return ObjectNumber;
			}

			// The setter ignores the value, so only ObjectNumber changes the number.
			set
			{
			}
		}

		internal long ObjectNumber
		{
			get
			{
				return this.indirectNumber;
			}

			set
			{
				this.indirectNumber = value;
			}
		}

		internal long GenerationNumber
		{
			get
			{
				return this.generationNumber;
			}

			set
			{
				this.generationNumber = value;
			}
		}


		/// <summary>
		/// Returns the next free number. A second call in the same pass keeps the old number and
		/// returns objectNumber unchanged, so an object reached twice gets one number, e.g. called
		/// with 7 twice gives 8 then 8.
		/// </summary>
		internal long AssignNumber(PdfSaveContext saveContext, long objectNumber)
		{
			if (saveContext.SaveId != this.previousUri)
			{
				this.previousUri = saveContext.SaveId;

				this.indirectNumber = objectNumber;

				objectNumber++;
			}

			return objectNumber;
		}

		/// <summary>
		/// Assigns object number to the object.
		/// </summary>
		/// <param name="saveContext">The save context.</param>
		/// <param name="objectNumber">The next available object number.</param>
		/// <returns>The next available object number after the object and all contained object were assigned.</returns>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public long AssignObjectNumber(object saveContext, long objectNumber)
		{
			// If saveContext is not a PdfSaveContext, null is passed on.
			return AssignNumber(saveContext as PdfSaveContext, objectNumber);
		}


		/// <summary>
		/// <see cref="Mivoza.Pdf.Core.Cos.PdfCosObject.Save(PdfSaveContext, long)"/> documentation.
		/// </summary>
		/// <param name="saveContext"><see cref="Mivoza.Pdf.Core.Cos.PdfCosObject.Save(PdfSaveContext, long)"/> documentation.</param>
		/// <param name="objectNumber"><see cref="Mivoza.Pdf.Core.Cos.PdfCosObject.Save(PdfSaveContext, long)"/> documentation.</param>
		internal override void Save(PdfSaveContext saveContext, long objectNumber)
		{
			// Writes the object only once per save pass, even when several references reach it.
			if (saveContext.SaveId != this.optionsLength)
			{
				this.optionsLength = saveContext.SaveId;

				// Records the file offset of the header for the cross-reference table; it must be
				// taken before any byte of the object is written.
				saveContext.ObjectOffsets[this.indirectNumber] = saveContext.Stream.Position;

				//write indirect object header.
				PdfTokenWriter.WriteIntegers(saveContext.Stream, this.indirectNumber);
				// The generation is always written as 0.
				PdfTokenWriter.ConnectPage(saveContext.Stream, "0 obj\n");
				//write contained object.
				this.ContainedObject.Save(saveContext, this.indirectNumber);
				//write indirect object footer.
				PdfTokenWriter.ConnectPage(saveContext.Stream, "\nendobj\n");
			}
		}

		/// <summary>
		/// <see cref="Mivoza.Pdf.Core.Cos.PdfCosObject.Write(object, long)"/> documentation.
		/// </summary>
		/// <param name="saveContext"><see cref="Mivoza.Pdf.Core.Cos.PdfCosObject.Save(PdfSaveContext, long)"/> documentation.</param>
		/// <param name="objectNumber"><see cref="Mivoza.Pdf.Core.Cos.PdfCosObject.Save(PdfSaveContext, long)"/> documentation.</param>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void Write(object saveContext, long objectNumber)
		{
			Save(saveContext as PdfSaveContext, objectNumber);
		}

		public bool ProcessObject(object saveContext)
		{
			PdfSaveContext context = saveContext as PdfSaveContext;
			bool firstInPass = this.processedUri != context.SaveId;
			this.processedUri = context.SaveId;
			return firstInPass;
		}

		public long AssignObjectNumberNoCheck(object saveContext, long objectNumber)
		{
			this.previousUri = (saveContext as PdfSaveContext).SaveId;
			this.indirectNumber = objectNumber;
			return objectNumber + 1;
		}

		public void WriteNoCheck(object saveContext, long objectNumber)
		{
			Save(saveContext as PdfSaveContext, objectNumber);
		}
	}
}
