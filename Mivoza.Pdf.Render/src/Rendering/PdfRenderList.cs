/*
 * Holds the node tree produced by rendering a page without a surface, plus the page's rotation, so
 * the list can later be drawn onto a rendering surface.
 */
using Mivoza.Pdf.Rendering.Core;

namespace Mivoza.Pdf.Rendering
{
	/// <summary>
	/// Represents a list of rendering instructions.
	/// </summary>
	public class PdfRenderList
	{
		#region Fields

		PdfRenderNode _builder;

		/// <summary>
		/// Copied from the page when the list is built; zero until then.
		/// </summary>
		int _rotation;
		#endregion

		#region Ctor

		internal PdfRenderList(PdfRenderNode builder)
		{
			_builder = builder;
		}
		#endregion

		#region Properties

		internal PdfRenderNode Builder
		{
			get { return _builder; }
			set { _builder = value; }
		}

		internal int Rotation
		{
			get { return _rotation; }
			set { _rotation = value; }
		}
		#endregion
	}
}
