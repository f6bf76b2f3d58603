/*
 * Page-level graphics that write content operators into the streams of a page's Contents array.
 * SearchPlugin is the stream that receives new operators; Compress encodes it and inserts a fresh
 * stream right after it, so drawing order is kept, while Clear and RebuildControl replace the
 * whole Contents array. Every method except the constructor casts the graphics container to
 * PdfPage or reads its Contents entry as a PdfCosArray, so it needs the container to be a page
 * whose Contents is an array. BeginOptionalContentGroup and EndOptionalContentGroup must be called
 * in pairs around the content they mark.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics.OptionalContent;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
	public class PdfPageGraphics : PdfGraphics
	{
		internal PdfPageGraphics(PdfPage page, bool disableForm, bool copyOnWrite) : base(page)
		{
			cosContentStream.InternalStream = new ChunkedContentStream(true, disableForm, copyOnWrite);
			cosContentStream.CopyPath = true;
		}

		/// <summary>
		/// Writes a transform for the page rotation and the rectangle corners into a buffer, then
		/// hands those bytes to the chunked stream's SetInsert.
		/// </summary>
		internal void RemovePlugin(PdfStandardRectangle rectangle)
		{
			var page = graphicsContainer as PdfPage;
			int rotation = page.Rotation;
			var stream = new MemoryStream(128);
			PdfOperatorWriter.WritePageRotationTransform(stream, rectangle.LLX, rectangle.LLY, rectangle.URX, rectangle.URY, rotation);
			var syntaxProvider = cosContentStream.InternalStream as ChunkedContentStream;
			// GetBuffer may be longer than the data written, so only Length bytes are passed.
			syntaxProvider.SetInsert(stream.GetBuffer(), 0, (int)stream.Length);
		}

		/// <summary>
		/// Resets the page to draw under its existing content and leaves its Contents array holding
		/// a single new stream backed by a PdfBlockStream.
		/// </summary>
		internal override void RebuildControl()
		{
			var page = graphicsContainer as PdfPage;
			page.ReplaceContext = false;
			page.SetGraphicsPosition(PdfPageGraphicsPosition.UnderExistingPageContent);
			page.Graphics = null;
			var contentsArray = graphicsContainer.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;
			contentsArray.Clear();
			SearchPlugin = new PdfCosStream();
			SearchPlugin.InternalStream = new PdfBlockStream();
			SearchPlugin.CopyPath = true;
			contentsArray.Add(SearchPlugin);
		}

		/// <summary>
		/// Encodes the current stream with Flate, then opens a new chunked stream with the old
		/// stream's ReopenState and inserts it right after the encoded one.
		/// </summary>
		public void Compress()
		{
			var syntaxProvider = SearchPlugin.InternalStream as ChunkedContentStream;
			syntaxProvider.DetachSuffix();
			SearchPlugin[PdfNames.Filter] = PdfNames.FlateDecode;
			SearchPlugin.InternalStream = syntaxProvider.FlateEncode();
			var contentsArray = graphicsContainer.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;
			// If the stream is not in the array, IndexOf returns -1 and the new stream is inserted
			// at the front.
			int currentContentStreamIndex = contentsArray.IndexOf(SearchPlugin);
			SearchPlugin = new PdfCosStream();
			SearchPlugin.InternalStream = new ChunkedContentStream(false, syntaxProvider.ReopenState, false);
			SearchPlugin.CopyPath = true;
			contentsArray.Insert(currentContentStreamIndex + 1, SearchPlugin);
		}

		/// <summary>
		/// Does nothing when the current stream is not a ChunkedContentStream.
		/// </summary>
		public override void CompressAndClose()
		{
			var syntaxProvider = SearchPlugin.InternalStream as ChunkedContentStream;
			if (syntaxProvider != null)
			{
				cosContentStream[PdfNames.Filter] = PdfNames.FlateDecode;
				cosContentStream.InternalStream = syntaxProvider.FlateEncode();
			}
		}

		/// <summary>
		/// The state stack is emptied before the base state is pushed, so exactly one state
		/// remains.
		/// </summary>
		public void Clear()
		{
			graphicsState.Clear();
			var state = new PdfGraphicsState();
			// The base state holds a dash phase of 99999999, an empty dash array, and a line cap
			// and line join cast from 99999.
			state.DashPhase = 99999999;
			state.DashPattern = new double[] { };
			state.LineCap = (PdfLineCap)99999;
			state.LineJoin = (PdfLineJoin)99999;
			mcidCount = 0;
			graphicsState.Push(state);
			SearchPlugin = new PdfCosStream();
			SearchPlugin.InternalStream = new ChunkedContentStream(true, false, false);
			SearchPlugin.CopyPath = true;
			// The Contents array and the Resources dictionary are both replaced, so any earlier
			// content and resources of the container are dropped.
			var contentsArray = new PdfCosArray();
			graphicsContainer.ContentStreamContainer[PdfNames.Contents] = contentsArray;
			contentsArray.Add(SearchPlugin);
			graphicsContainer.ContentStreamContainer[PdfNames.Resources] = new PdfCosDictionary();
		}

		/// <summary>
		/// Needs the page to belong to a document. Creates the Resources and Properties
		/// dictionaries if they are missing, registers the group under its UpdateAspect name, and
		/// then writes the begin operator.
		/// </summary>
		public void BeginOptionalContentGroup(PdfOptionalContentGroup ocg)
		{
			var page = graphicsContainer as PdfPage;

			if (page.Document == null)
			{
				throw new InvalidOperationException("The page must be included in a document before creating optional content.");
			}

			var resources = graphicsContainer.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
			if (resources == null)
			{
				resources = new PdfCosDictionary();
				graphicsContainer.ContentStreamContainer[PdfNames.Resources] = resources;
			}
			var properties = resources[PdfNames.Properties] as PdfCosDictionary;
			if (properties == null)
			{
				properties = new PdfCosDictionary();
				resources[PdfNames.Properties] = properties;
			}
			properties[ocg.UpdateAspect] = ocg.SearchPartition;

			page.Document.OptionalContentProperties.CopyAction.Add(ocg);
			// Adds the group to the page only if it is not already there, with BuildBuilder set to
			// true just for that Add.
			if (page.OptionalContentGroups.IndexOf(ocg) < 0)
			{
				page.OptionalContentGroups.BuildBuilder = true;
				page.OptionalContentGroups.Add(ocg);
				page.OptionalContentGroups.BuildBuilder = false;
			}

			PdfOperatorWriter.BeginOptionalContent(SearchPlugin.InternalStream, ocg.UpdateAspect);
		}

		/// <summary>
		/// Writes the end operator that closes the section opened by BeginOptionalContentGroup.
		/// </summary>
		public void EndOptionalContentGroup()
		{
			PdfOperatorWriter.EndMarkedContent(SearchPlugin.InternalStream);
		}
	}
}
