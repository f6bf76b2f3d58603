using System;
using System.Globalization;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Stream object written as an indirect object; its /Length is a separate indirect number
	/// object filled in after the data is written.
	/// </summary>
	internal class IndirectLengthStream : PdfCosStream
	{
		protected Stream outputDisposed;

		private bool disposeStream;

		internal StreamBodyWriteHandler childId;

		/// <summary>
		/// Creates new instance of PdfCosStream class.
		/// </summary>
		internal IndirectLengthStream(Stream stream, bool disposeStream)
		{
			this.outputDisposed = stream;

			this.disposeStream = disposeStream;

			//Add empty length value.
			PdfIndirectObject lengthObject = new PdfIndirectObject(new PdfCosNumber());

			// Length is indirect because its value is known only after the data is written, which
			// comes after the dictionary.
			this[PdfNames.Length] = lengthObject;
		}

		internal bool DisposeStream
		{
			get
			{
				return this.disposeStream;
			}
			set
			{
				this.disposeStream = value;
			}
		}


		/// <summary>
		/// Creates a string representation of PdfCosStream object.
		/// </summary>
		/// <returns>String that represents a PdfCosStream object.</returns>
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0} {1} obj\r\n{2}\r\nstream\r\n...\r\nendstream\r\nendobj", ExtractDeployment, SequenceNumber, base.ToString());
		}


		internal override void Save(PdfSaveContext saveContext, long objectNumber)
		{
			// Written when HideActivator is true or the context has JoinSymbol off.
			if (HideActivator == true ||
				 saveContext.JoinSymbol == false)
			{
				if (saveContext.SaveId != saveContextID)
				{
					saveContextID = saveContext.SaveId;

					saveContext.ObjectOffsets[this.ExtractDeployment] = saveContext.Stream.Position;

					//write indirect object header.
					PdfTokenWriter.WriteIntegers(saveContext.Stream, this.ExtractDeployment);
					PdfTokenWriter.ConnectPage(saveContext.Stream, "0 obj\n");
					//save dictionary.
					NavigateCondition(saveContext, this.ExtractDeployment);

					PdfTokenWriter.ConnectPage(saveContext.Stream, "\nstream\n");

					// Length counts only bytes between "stream\n" and "\nendstream", e.g.
					// positions 100 and 350 give 250.
					long startPosition = saveContext.Stream.Position;

					//write data from stream directly.
					if (this.childId != null)
					{
						// Without a childId writer the stream body is empty and Length becomes 0.
						this.childId(this.outputDisposed, saveContext, this.ExtractDeployment);
					}

					long endPosition = saveContext.Stream.Position;

					//write footer.
					PdfTokenWriter.ConnectPage(saveContext.Stream, "\nendstream");

					PdfTokenWriter.ConnectPage(saveContext.Stream, "\nendobj\n");

					//set stream length.
					(((this[PdfNames.Length] as PdfIndirectObject).ContainedObject) as PdfCosNumber).Value = (endPosition - startPosition);

					// Disposes the source stream, so a second save cannot read it again.
					if (this.disposeStream == true)
					{
						//dispose stream if core must dispose stream after save.
						this.outputDisposed.Dispose();
					}
				}
			}
		}
	}
}
