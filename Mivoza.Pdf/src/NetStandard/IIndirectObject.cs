using System.IO;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Delegate that receives a source stream, the save context it is written into and the object
	/// number assigned to it.
	/// </summary>
	internal delegate void StreamBodyWriter(Stream sourceStream, PdfSaveContext saveContext, long objectNumber);
	/// <summary>
	/// Contract for objects that take part in writing a document: each gets an object number and
	/// then writes itself into the save context.
	/// </summary>
	internal interface IIndirectObject
	{
		/// <summary>
		/// Object number currently held by this object.
		/// </summary>
		long Number { get; set; }
		
		/// <summary>
		/// Returns whether the object was processed for the given save context.
		/// </summary>
		bool ProcessObject(object saveContext);
		long AssignObjectNumber(object saveContext, long objectNumber);
		/// <summary>
		/// The NoCheck variants sit beside the checked ones; callers choose which pair to use, so
		/// the two must not be mixed up.
		/// </summary>
		long AssignObjectNumberNoCheck(object saveContext, long objectNumber);
		void Write(object saveContext, long objectNumber);
		void WriteNoCheck(object saveContext, long objectNumber);
	}
}
