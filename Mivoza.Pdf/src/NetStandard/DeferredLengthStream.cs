using System.ComponentModel;
using System.Globalization;
using Mivoza;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// A stream whose /Length is written as a separate object, because the length is known only
	/// after the data is written.
	/// </summary>
	internal class DeferredLengthStream : PdfCosStream
	{
		// Fields
		protected System.IO.Stream parentColor;
		private bool nodePosition;
		internal StreamBodyWriter sessionCollection;

		// Methods
		internal DeferredLengthStream(System.IO.Stream stream, bool optional)
		{
			this.parentColor = stream;
			// When true, the source stream is disposed after writing.
			this.nodePosition = optional;
			IndirectObjectContainer context = new IndirectObjectContainer(new PdfCosNumber());
			base[PdfNames.Length] = context;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0} {1} obj\r\n{2}\r\nstream\r\n...\r\nendstream\r\nendobj", new object[] { this.ExtractDeployment, this.SequenceNumber, base.ToString() });
		}

		internal override void Save(PdfSaveContext saveContext, long objectNumber)
		{
			// Writes once per save pass, and only when the object applies or the context does not
			// restrict output.
			if ((base.HideActivator || !saveContext.JoinSymbol) && (saveContext.SaveId != this.saveContextID))
			{
				this.WriteNoCheck(saveContext, objectNumber);
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void WriteNoCheck(object saveContextObj, long objectNumber)
		{
			PdfSaveContext dictionary = saveContextObj as PdfSaveContext;
			this.saveContextID = dictionary.SaveId;
			dictionary.ObjectOffsets[this.ExtractDeployment] = dictionary.Stream.Position;
			PdfTokenWriter.WriteIntegers(dictionary.Stream, new long[] { this.ExtractDeployment });
			dictionary.Stream.Write(containerHeader, 0, optionsHeader);
			this.NavigateCondition(dictionary, this.ExtractDeployment);
			dictionary.Stream.Write(nameAvailable, 0, managerSet);
			// The length is measured between the start and the end of the data written by the
			// callback.
			long position = dictionary.Stream.Position;
			if (this.sessionCollection != null)
			{
				this.sessionCollection(this.parentColor, dictionary, this.ExtractDeployment);
			}
			long num2 = dictionary.Stream.Position;
			dictionary.Stream.Write(childColor, 0, currentSyncObject);
			dictionary.Stream.Write(activeVariable, 0, wrapperInitialized);
			((this[PdfNames.Length] as IndirectObjectContainer).ToggleSelection as PdfCosNumber).Value = num2 - position;
			if (this.nodePosition)
			{
				this.parentColor.Dispose();
			}
		}

		// Properties
		internal bool AttachPath
		{
			get
			{
				return this.nodePosition;
			}
			set
			{
				this.nodePosition = value;
			}
		}
	}
}
