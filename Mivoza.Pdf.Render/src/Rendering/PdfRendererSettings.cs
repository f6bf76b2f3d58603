using System.Collections.Generic;

using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Rendering
{
	/// <summary>
	/// Represents the settings used to render content.
	/// </summary>
	public class PdfRendererSettings
	{
		#region Fields

		/// <summary>
		/// Internal settings keyed by number, starting empty for every instance.
		/// </summary>
		Dictionary<long, object> _settings;

		bool _overrideBackground;

		int _backgroundColor;

		double _x;

		double _y;

		double _ix;

		double _iy;

		PdfRenderingSurface _rps;

		bool _sg;

		bool _erc;

		PdfFontSubstitution _fs;

		bool _ast;

		bool _ai;

		bool _ag;

		bool _aann;

		bool _affo;

		PdfRenderingErrorHandling _eh;

		#endregion

		#region Ctor

		/// <summary>
		/// Initializes a new instance of the PdfRendererSettings class.
		/// </summary>
		public PdfRendererSettings()
			: this(96, 96)
		{
		}

		/// <summary>
		/// Initializes a new instance of the PdfRendererSettings class.
		/// </summary>
		/// <param name="dpiX">The X resolution.</param>
		/// <param name="dpiY">The Y resolution.</param>
		public PdfRendererSettings(double dpiX, double dpiY)
			: this(dpiX, dpiY, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the PdfRendererSettings class.
		/// </summary>
		/// <param name="dpiX">The X resolution.</param>
		/// <param name="dpiY">The Y resolution.</param>
		/// <param name="renderingSurface">A rendering surface.</param>
		public PdfRendererSettings(double dpiX, double dpiY, PdfRenderingSurface renderingSurface)
		{
			_x = dpiX;
			_y = dpiY;

			_ix = dpiX;

			_iy = dpiY;

			_rps = renderingSurface;

			// 16777215 is 0xFFFFFF, white in RGB.
			_backgroundColor = 16777215;

			// Only the BackgroundColor setter turns the override on, so the default white does not
			// override the page's own background.
			_overrideBackground = false;

			_sg = false;

			_erc = false;

			_ast = true;

			_ai = true;

			_ag = true;

			_aann = true;

			_affo = true;

			// By default, errors in page content are ignored and rendering goes on.
			_eh = PdfRenderingErrorHandling.IgnorePageContentErrors;

			_settings = new Dictionary<long, object>();
		}
		#endregion

		#region Properties

		internal Dictionary<long, object> Settings
		{
			get { return _settings; }
		}

		internal bool OverrideBackground
		{
			get { return _overrideBackground; }
		}

		/// <summary>
		/// Gets or sets the background color.
		/// </summary>
		public int BackgroundColor
		{
			get
			{
				return _backgroundColor;
			}
			set
			{
				// Setting any value, including white, marks the background as overridden.
				_backgroundColor = value;

				_overrideBackground = true;
			}
		}

		/// <summary>
		/// Gets or sets the rendering X resolution.
		/// </summary>
		public double DpiX
		{
			get
			{
				return _x;
			}
			set
			{
				_x = value;

				// Writing DpiX also overwrites InfoDpiX, so InfoDpiX must be set after DpiX for
				// the two to differ.
				_ix = value;
			}
		}

		/// <summary>
		/// Gets or sets the rendering Y resolution.
		/// </summary>
		public double DpiY
		{
			get
			{
				return _y;
			}
			set
			{
				_y = value;

				// Writing DpiY also overwrites InfoDpiY, so InfoDpiY must be set after DpiY for
				// the two to differ.
				_iy = value;
			}
		}

		/// <summary>
		/// Gets or sets the X resolution encoded within an image file. If the value of this property is
		/// different from the value of the DpiX property, the image is scaled accordingly.
		/// </summary>
		public double InfoDpiX
		{
			get
			{
				return _ix;
			}
			set
			{
				_ix = value;
			}
		}

		/// <summary>
		/// Gets or sets the Y resolution encoded within an image file. If the value of this property is
		/// different from the value of the DpiY property, the image is scaled accordingly.
		/// </summary>
		public double InfoDpiY
		{
			get
			{
				return _iy;
			}
			set
			{
				_iy = value;
			}
		}

		/// <summary>
		/// Gets or sets the rendering surface to use to output the rendered content.
		/// </summary>
		public PdfRenderingSurface RenderingSurface
		{
			get
			{
				return _rps;
			}
			set
			{
				_rps = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to snap rectangles to grid when rendering content, removing the space between adjacent rendered rectangles.
		/// </summary>
		public bool SnapRectanglesToGrid
		{
			get
			{
				return _sg;
			}
			set
			{
				_sg = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to enable rendering cache. Rendering cache
		/// improves performance for repeating drawings and inline images.
		/// </summary>
		public bool EnableRenderingCache
		{
			get
			{
				return _erc;
			}
			set
			{
				_erc = value;
			}
		}

		/// <summary>
		/// Gets or sets the font substitution settings used to build replacement fonts.
		/// </summary>
		public PdfFontSubstitution FontSubstitution
		{
			get
			{
				return _fs;
			}
			set
			{
				_fs = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to render text.
		/// </summary>
		public bool RenderText
		{
			get
			{
				return _ast;
			}
			set
			{
				_ast = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to render images.
		/// </summary>
		public bool RenderImages
		{
			get
			{
				return _ai;
			}
			set
			{
				_ai = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to render vector graphics.
		/// </summary>
		public bool RenderGraphics
		{
			get
			{
				return _ag;
			}
			set
			{
				_ag = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to render annotations.
		/// </summary>
		public bool RenderAnnotations
		{
			get
			{
				return _aann;
			}
			set
			{
				_aann = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to render form fields.
		/// </summary>
		public bool RenderFormFields
		{
			get
			{
				return _affo;
			}
			set
			{
				_affo = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating how to handle errors that occur while
		/// parsing page content streams.
		/// </summary>
		public PdfRenderingErrorHandling ErrorHandling
		{
			get
			{
				return _eh;
			}
			set
			{
				_eh = value;
			}
		}
		#endregion
	}
}
