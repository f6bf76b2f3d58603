using System;
using System.Globalization;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Implements a 'Reference' built-in object.
	/// </summary>
	internal class PdfCosReference : PdfCosObject
	{
		private long objectNumber;

		private int generationNumber;

		/// <summary>
		/// Creates a new instance of PdfCosReference class.
		/// </summary>
		public PdfCosReference()
		{
			this.wrapperInstance = PdfCosObjectType.IndirectReference;
		}

		/// <summary>
		/// Creates a new instance of PdfCosReference class.
		/// </summary>
		/// <param name="objectNumber">The object indirect reference number.</param>
		/// <param name="generationNumber">The object indirect reference generation number.</param>
		public PdfCosReference(int objectNumber, int generationNumber) : this()
		{
			this.objectNumber = objectNumber;

			this.generationNumber = generationNumber;
		}

		/// <summary>
		/// Gets or sets an indirect reference object number.
		/// </summary>
		public long HidePackage
		{
			get
			{
				return this.objectNumber;
			}

			set
			{
				this.objectNumber = value;
			}
		}

		/// <summary>
		/// Gets or sets an indirect reference generation number.
		/// </summary>
		public int GenerationNumber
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
		/// <see cref="Mivoza.Pdf.Core.Cos.PdfCosObject.ToString()"/> documentation.
		/// </summary>
		/// <returns><see cref="Mivoza.Pdf.Core.Cos.PdfCosObject.ToString()"/> documentation.</returns>
		public virtual string BatchBuildFile()
		{
			// Invariant culture keeps digits free of culture separators, e.g. "12 0 R".
			return string.Format(CultureInfo.InvariantCulture, "{0} {1} R", this.objectNumber, this.generationNumber);
		}

		/// <summary>
		/// <see cref="Mivoza.Pdf.Core.Cos.PdfCosObject.Save(PdfSaveContext, long)"/> documentation.
		/// </summary>
		/// <param name="saveContext"><see cref="Mivoza.Pdf.Core.Cos.PdfCosObject.Save(PdfSaveContext, long)"/> documentation.</param>
		/// <param name="objectNumber"><see cref="Mivoza.Pdf.Core.Cos.PdfCosObject.Save(PdfSaveContext, long)"/> documentation.</param>
		internal override void Save(PdfSaveContext saveContext, long objectNumber)
		{
			PdfTokenWriter.WriteIntegers(saveContext.Stream, this.objectNumber, this.generationNumber);

			// Only "R" is written here; WriteIntegers is expected to write "N G " before it.
			PdfTokenWriter.ConnectPage(saveContext.Stream, "R");
		}



		/// <summary>
		/// Determines whether specified object is equal to this object.
		/// </summary>
		/// <param name="objectToMatch">Object to compare with.</param>
		/// <returns>True if objects are equals, else false.</returns>
		protected internal override bool IsLogicalMatch(PdfCosObject objectToMatch)
		{
			PdfCosReference indRef = objectToMatch as PdfCosReference;

			if (indRef == null)
			{
				return false;
			}

			if (indRef.HidePackage == this.HidePackage)
			{
				return indRef.GenerationNumber == this.GenerationNumber;
			}

			return false;
		}
	}
}
