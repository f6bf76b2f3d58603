using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Indirect object wrapper: holds one contained object and writes it as "N 0 obj ... endobj".
	/// Number assignment and saving each run at most once per save pass.
	/// </summary>
	internal class ClientToken : PdfCosObject, MenuItemService
	{
		private PdfCosObject containedObject;

		/// <summary>
		/// Save pass id seen by CloseBitmap; when it matches the context's NavigateStub, the number
		/// is already assigned for this pass.
		/// </summary>
		protected int previousUri;

		/// <summary>
		/// Save pass id seen by Save; kept apart from previousUri so numbering and writing each
		/// guard themselves independently.
		/// </summary>
		protected int optionsLength;

		/// <summary>
		/// Creates new instance of PdfCosIndirectObject class.
		/// </summary>
		/// <param name="containedObject">The object that is contained by indirect object.</param>
		internal ClientToken(PdfCosObject containedObject)
		{
			this.lineToken = PdfCosObjectType.CosContainer;

			this.containedObject = containedObject;
		}

		#region fields

		private long indirectNumber;

		private long generationNumber;

		#endregion fields

		/// <summary>
		/// Gets contained object.
		/// </summary>
		internal PdfCosObject DisconnectCondition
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
				return HidePackage;
			}

			// The setter ignores the value, so only HidePackage changes the number.
			set
			{
			}
		}

		internal long HidePackage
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

		internal long SearchNetwork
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
		internal long CloseBitmap(ConditionDesigner saveContext, long objectNumber)
		{
			if (saveContext.NavigateStub != this.previousUri)
			{
				this.previousUri = saveContext.NavigateStub;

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
			// If saveContext is not a ConditionDesigner, null is passed on.
			return CloseBitmap(saveContext as ConditionDesigner, objectNumber);
		}


		/// <summary>
		/// <see cref="Mivoza.Pdf.Core.Cos.PdfCosObject.Save(ConditionDesigner, long)"/> documentation.
		/// </summary>
		/// <param name="saveContext"><see cref="Mivoza.Pdf.Core.Cos.PdfCosObject.Save(ConditionDesigner, long)"/> documentation.</param>
		/// <param name="objectNumber"><see cref="Mivoza.Pdf.Core.Cos.PdfCosObject.Save(ConditionDesigner, long)"/> documentation.</param>
		internal override void Save(ConditionDesigner saveContext, long objectNumber)
		{
			// Writes the object only once per save pass, even when several references reach it.
			if (saveContext.NavigateStub != this.optionsLength)
			{
				this.optionsLength = saveContext.NavigateStub;

				// Records the file offset of the header for the cross-reference table; it must be
				// taken before any byte of the object is written.
				saveContext.LoadResource[this.indirectNumber] = saveContext.DeployProject.Position;

				//write indirect object header.
				StoreCollection.DisconnectBuilder(saveContext.DeployProject, this.indirectNumber);
				// The generation is always written as 0.
				StoreCollection.ConnectPage(saveContext.DeployProject, "0 obj\n");
				//write contained object.
				this.DisconnectCondition.Save(saveContext, this.indirectNumber);
				//write indirect object footer.
				StoreCollection.ConnectPage(saveContext.DeployProject, "\nendobj\n");
			}
		}

		/// <summary>
		/// <see cref="Mivoza.Pdf.Core.Cos.PdfCosObject.Write(object, long)"/> documentation.
		/// </summary>
		/// <param name="saveContext"><see cref="Mivoza.Pdf.Core.Cos.PdfCosObject.Save(ConditionDesigner, long)"/> documentation.</param>
		/// <param name="objectNumber"><see cref="Mivoza.Pdf.Core.Cos.PdfCosObject.Save(ConditionDesigner, long)"/> documentation.</param>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void Write(object saveContext, long objectNumber)
		{
			Save(saveContext as ConditionDesigner, objectNumber);
		}
	}
}
