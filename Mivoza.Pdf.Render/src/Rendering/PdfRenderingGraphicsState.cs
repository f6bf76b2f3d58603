using System.ComponentModel;

using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.Fonts;

using Mivoza.Pdf.Render.NetStandard;
using System.Collections.Generic;

namespace Mivoza.Pdf.Rendering
{
	/// <summary>
	/// An extended graphics state used to determine the visual appearance of a page in Mivoza.PDF.Render.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class PdfRenderingGraphicsState : PdfGraphicsState
	{
		#region Fields

		string _identifier;

		GraphicPattern _strokePattern;

		GraphicPattern _fillPattern;

		GraphicSoftMask _softMask;

		bool _textClipping;

		int _clippingToken;

		PageFont _referenceHelper;

		List<GlyphDisplayContext> _glyphContexts;

		GraphicPath _clippingPath;

		PdfMatrix _activeMatrix;

		PdfMatrix _fontMatrix;
		#endregion

		#region Ctor

		internal PdfRenderingGraphicsState()
		{
			_glyphContexts = new List<GlyphDisplayContext>();

			_activeMatrix = new PdfMatrix();

			_fontMatrix = new PdfMatrix();

			_textClipping = false;

			_clippingToken = 0;
		}

		/// <summary>
		/// The glyph list and active matrix are copied so the copy can change them without touching
		/// the source state; patterns, soft mask and reference helper are shared.
		/// </summary>
		internal PdfRenderingGraphicsState(PdfRenderingGraphicsState value)
			: base(value)
		{
			_strokePattern = value.StrokePattern;

			_fillPattern = value.FillPattern;

			_referenceHelper = value._referenceHelper;

			_glyphContexts = new List<GlyphDisplayContext>();

			_glyphContexts.AddRange(value.GlyphContexts);

			_activeMatrix = new PdfMatrix(value.ActiveMatrix);

			_textClipping = value._textClipping;

			_softMask = value._softMask;

			_clippingToken = value._clippingToken;
		}
		#endregion
		
		#region Properties

		internal string Identifier
		{
			get
			{
				return _identifier;
			}
			set
			{
				_identifier = value;
			}
		}

		/// <summary>
		/// Gets or sets the current stroke color to use stroking vector paths. A stroke color is a one-, three-, or four-dimensional array
		/// which defines a color by specifying values for components of a current color space.
		/// </summary>
		public override double[] StrokeColor
		{
			get
			{
				return base.StrokeColor;
			}
			set
			{
				base.StrokeColor = value;

				// A plain stroke color and a stroke pattern exclude each other: setting the color
				// clears the pattern.
				_strokePattern = null;
			}
		}

		/// <summary>
		/// Gets or sets the current fill color to use filling vector paths. A fill color is a one-, three-, or 
		/// four-dimensional array which defines a
		/// color by specifying values for components of a current color space.
		/// </summary>
		public override double[] FillColor
		{
			get
			{
				return base.FillColor;
			}
			set
			{
				base.FillColor = value;

				// A plain fill color and a fill pattern exclude each other: setting the color
				// clears the pattern.
				_fillPattern = null;
			}
		}

		/// <summary>
		/// Replaces the current stroke color with a new pattern stroke color.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public GraphicPattern StrokePattern
		{
			get
			{
				return _strokePattern;
			}
			set
			{
				// Writes the base color directly, so the override above does not clear the pattern
				// being set here.
				base.StrokeColor = null;

				_strokePattern = value;
			}
		}

		/// <summary>
		/// Replaces the current fill color with a new pattern fill color.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public GraphicPattern FillPattern
		{
			get
			{
				return _fillPattern;
			}
			set
			{
				// Writes the base color directly, so the override above does not clear the pattern
				// being set here.
				base.FillColor = null;

				_fillPattern = value;
			}
		}

		/// <summary>
		/// Gets or sets the current soft mask.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		internal GraphicSoftMask SoftMask
		{
			get
			{
				return _softMask;
			}
			set
			{
				_softMask = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the current clipping path is modified by a text rendering mode.
		/// </summary>
		internal bool IsTextClippingEnabled
		{
			get
			{
				return _textClipping;
			}
			set
			{
				_textClipping = value;
			}
		}

		/// <summary>
		/// Gets the clipping token. Used to create intersections between clipping paths and clipping text.
		/// </summary>
		internal int ClippingToken
		{
			get
			{
				return _clippingToken;
			}
			set
			{
				_clippingToken = value;
			}
		}

		/// <summary>
		/// Gets a reference to the reference helper used to register rendered text.
		/// </summary>
		internal PageFont ReferenceHelper
		{
			get
			{
				return _referenceHelper;
			}
			set
			{
				_referenceHelper = value;
			}
		}

		internal List<GlyphDisplayContext> GlyphContexts
		{
			get
			{
				return _glyphContexts;
			}
			set
			{
				_glyphContexts = value;
			}
		}

		internal GraphicPath CurrentClippingPath
		{
			get
			{
				return _clippingPath;
			}
			set
			{
				_clippingPath = value;
			}
		}

		internal PdfMatrix ActiveMatrix
		{
			get
			{
				return _activeMatrix;
			}
			set
			{
				_activeMatrix = value;
			}
		}

		/// <summary>
		/// Set on the state a form XObject is drawn with.
		/// </summary>
		internal bool SortPath { get; set; }

		internal PdfMatrix FontMatrix
		{
			get
			{
				return _fontMatrix;
			}
			set
			{
				_fontMatrix = value;
			}
		}
		#endregion
	}
}
