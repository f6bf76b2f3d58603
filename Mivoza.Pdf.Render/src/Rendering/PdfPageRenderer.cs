using System;
using System.Collections.Generic;
using System.IO;

using Mivoza.Pdf;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Imaging.Png;
using Mivoza.Pdf.Imaging.Tiff;
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

using Mivoza.Pdf.Render.NetStandard;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Rendering
{
	/// <summary>
	/// Implements a rasterizer.
	/// </summary>
	public class PdfPageRenderer
	{
		#region Fields

		/// <summary>
		/// Page whose crop box, user unit and rotation drive every size and transform computed
		/// here.
		/// </summary>
		PdfPage _page;

		/// <summary>
		/// Page-to-device transform, rebuilt on every GetPageBoundingBox call, so it always
		/// reflects the last DPI pair requested.
		/// </summary>
		PdfMatrix _kMatrix;

		PageRenderPipeline _pipelineSettings;

		/// <summary>
		/// Volatile because StopPageToRenderListConversion may set it from another thread while a
		/// conversion is running.
		/// </summary>
		volatile bool _aborted;
		
		IGraphicRenderer _graphicRenderer;

		/// <summary>
		/// Null when the last conversion reported no errors; callers must not expect an empty
		/// array.
		/// </summary>
		PdfRenderingError[] _renderingErrors;
		#endregion

		#region Ctor

		/// <summary>
		/// Initializes a new instance of the PdfPageRenderer class.
		/// </summary>
		/// <param name="page">Reference to the page object.</param>
		public PdfPageRenderer(PdfPage page)
		{
			_page = page;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the graphic renderer used to process vectors and text.
		/// </summary>
		public IGraphicRenderer GraphicRenderer
		{
			get
			{
				return _graphicRenderer;
			}
			set
			{
				_graphicRenderer = value;
			}
		}

		/// <summary>
		/// Returns errors that occured during the last rendering process.
		/// </summary>
		public PdfRenderingError[] RenderingErrors
		{
			get { return _renderingErrors; }
		}
		#endregion

		#region Methods

		/// <summary>
		/// Creates a rendering surface.
		/// </summary>
		/// <typeparam name="T">The rendering surface type.</typeparam>
		/// <param name="dpiX">The X resolution to use to calculate the rendering surface size.</param>
		/// <param name="dpiY">The Y resolution to use to calculate the rendering surface size.</param>
		/// <returns>Returns a rendering surface.</returns>
		public T CreateRenderingSurface<T>(double dpiX, double dpiY) where T : PdfRenderingSurface, new()
		{
			// The size is truncated to int below, so fractional pixel extents are dropped rather
			// than rounded.
			PdfSize size = GetPageImageSize(dpiX, dpiY);

			T pdfRenderingSurface = new T();

			pdfRenderingSurface.SetSize((int)size.Width, (int)size.Height);

			return pdfRenderingSurface;
		}

		/// <summary>
		/// Calculates a page's image size (the image which would be obtained if the page would be rendered with the specified DPI).
		/// </summary>
		/// <param name="dpi">The resolution used to calculate the page image size.</param>
		/// <returns>Returns a page image size.</returns>
		public PdfSize GetPageImageSize(double dpi)
		{
			return GetPageImageSize(dpi, dpi);
		}


		/// <summary>
		/// Calculates a page's image size (the image which would be obtained if the page would be rendered with the
		/// specified DPIs).
		/// </summary>
		/// <param name="dpiX">The X resolution used to calculate the page image size.</param>
		/// <param name="dpiY">The Y resolution used to calculate the page image size.</param>
		/// <returns>Returns a page image size.</returns>
		public PdfSize GetPageImageSize(double dpiX, double dpiY)
		{
			var rc = GetPageImageBox(dpiX, dpiY);

			return new PdfSize(rc[2] - rc[0], rc[3] - rc[1]);
		}

		/// <summary>
		/// Calculates a page's image box (the image which would be obtained if the page would be rendered with the
		/// specified DPIs).
		/// </summary>
		/// <param name="dpiX">The X resolution used to calculate the page image size.</param>
		/// <param name="dpiY">The Y resolution used to calculate the page image size.</param>
		/// <returns>Returns a page image box.</returns>
		public int[] GetPageImageBox(double dpiX, double dpiY)
		{
			var rc = GetPageBoundingBox(dpiX, dpiY);

			return new int[] { rc.X1, rc.Y1, rc.X2, rc.Y2 };
		}

		internal BoundingBox GetPageBoundingBox(double dpiX, double dpiY)
		{
			// A point is 1/72 inch, so the scale is userUnit * dpi / 72; at 144 DPI with UserUnit
			// 1 the scale is 2.
			double userUnit = _page.UserUnit;

			PdfStandardRectangle cropBox = _page.CropBox;

			// A page without a crop box falls back to its media box; the same fallback is repeated
			// in each conversion method.
			if (cropBox == null)
			{
				cropBox = _page.MediaBox;
			}
			_kMatrix = new PdfMatrix();

			double scaleX = userUnit * dpiX / 72.0;
			double scaleY = userUnit * dpiY / 72.0;

			// Move the crop box's upper-left corner to the origin before scaling, so the top of
			// the page becomes device row zero.
			_kMatrix.Translate(-cropBox.LLX, -cropBox.URY);
			// The negative Y scale flips PDF's upward Y axis into downward image rows; it must
			// come after the translation so the shift is in page units.
			_kMatrix.Multiply(PdfMatrix.ScaledMatrix(scaleX, -scaleY), true);
			// Rotation is applied last, so a 90 or 270 degree page swaps the width and height of
			// the resulting box.
			_kMatrix.Multiply(PdfMatrix.RotatedMatrix((double)_page.Rotation), true);

			// Transforming the crop box through the same matrix gives its device extent, e.g. a
			// 612x792 box at 96 DPI gives 816x1056.
			double[] cb = _kMatrix.TransformRectangle(cropBox.LLX, cropBox.LLY, cropBox.URX, cropBox.URY);

			return new BoundingBox(cb[0], cb[1], cb[2], cb[3]);
		}

		/// <summary>
		/// Rasterizes the page to the specified rendering surface.
		/// </summary>
		/// <param name="settings">The rasterization settings.</param>
		/// <returns>Returns the page dimensions used on conversion. This is not the dimensions of the output image!</returns>
		public PdfSize ConvertPageToImage(PdfRendererSettings settings)
		{
			if (settings == null)
			{
				throw new ArgumentNullException("settings");
			}

			// This overload writes no stream, so the only output is the caller's surface, which is
			// therefore required.
			if (settings.RenderingSurface == null)
			{
				throw new ArgumentNullException("settings.RenderingSurface");
			}

			// A null stream means the image is left in the surface and nothing is encoded.
			return ConvertPageToImage(null, PdfPageImageFormat.Raw, settings);
		}

		/// <summary>
		/// Rasterizes the page to the specified rendering surface.
		/// </summary>
		/// <param name="resolution">The image resolution.</param>
		/// <param name="stream">The stream where to write the output image.</param>
		/// <param name="pageImageFormat">The output image.</param>
		/// <returns>Returns the page dimensions used on conversion. This is not the dimensions of the output image!</returns>
		public PdfSize ConvertPageToImage(double resolution, Stream stream, PdfPageImageFormat pageImageFormat)
		{
			PdfRendererSettings settings = new PdfRendererSettings();

			// Setting DpiX and DpiY also resets InfoDpiX and InfoDpiY to the same resolution.
			settings.DpiX = settings.DpiY = resolution;

			return ConvertPageToImage(stream, pageImageFormat, settings);
		}

		/// <summary>
		/// Rasterizes the page to the specified rendering surface.
		/// </summary>
		/// <param name="stream">The stream where to write the output image.</param>
		/// <param name="pageImageFormat">The output image.</param>
		/// <param name="settings">The rasterization settings.</param>
		/// <returns>Returns the page dimensions used on conversion. This is not the dimensions of the output image!</returns>
		public PdfSize ConvertPageToImage(Stream stream, PdfPageImageFormat pageImageFormat, PdfRendererSettings settings)
		{
			double userUnit = _page.UserUnit;

			PdfStandardRectangle cropBox = _page.CropBox;

			if (cropBox == null)
			{
				cropBox = _page.MediaBox;
			}
			if (settings == null)
			{
				settings = new PdfRendererSettings();
			}

			// This call also rebuilds _kMatrix for the requested resolution.
			BoundingBox bounds = GetPageBoundingBox(settings.DpiX, settings.DpiY);

			PdfRenderingSurface surface = settings.RenderingSurface;

			if (surface != null)
			{
				// Drawing goes to the base surface, not to a wrapper supplied by the caller.
				surface = surface.BaseSurface;

				// Black-and-white output is drawn into an 8-bit gray surface first; WritePng or
				// WriteTiff binarize it into the caller's surface afterwards.
				if (surface.Type == PdfRenderingSurfaceType.BlackWhite)
				{
					if (surface is PdfBlackWhiteStripRenderingSurface)
					{
						surface = new PdfGray8StripRenderingSurface(bounds.X1, bounds.Y1, bounds.X2 - bounds.X1, bounds.Y2 - bounds.Y1);
					}
					else
					{
						surface = new PdfGray8RenderingSurface(bounds.X1, bounds.Y1, bounds.X2 - bounds.X1, bounds.Y2 - bounds.Y1);
					}
				}
			}
			else
			{
				surface = new PdfArgbIntRenderingSurface(bounds.X1, bounds.Y1, bounds.X2 - bounds.X1, bounds.Y2 - bounds.Y1);
			}

			// A caller-supplied surface that is smaller than the page box is rejected instead of
			// being clipped.
			if (!surface.ShowServer(bounds.X2 - bounds.X1, bounds.Y2 - bounds.Y1))
			{
				throw new ArgumentException("Rendering surface is too small for the page.");
			}
			surface.Bounds = new BoundingBox(bounds);
			
			surface.parentColor = bounds.X2 - bounds.X1;
			surface.nodePosition = bounds.Y2 - bounds.Y1;
			
			// When a gray intermediate replaced the caller's surface, the caller's surface still
			// receives the page bounds and size, because the encoders read them.
			if (settings.RenderingSurface != null)
			{
				if (!ReferenceEquals(settings.RenderingSurface, surface))
				{
					settings.RenderingSurface.Bounds = new BoundingBox(bounds);

					settings.RenderingSurface.parentColor = bounds.X2 - bounds.X1;
					settings.RenderingSurface.nodePosition = bounds.Y2 - bounds.Y1;
				}
			}

			PdfTileRenderer pdfContentStreamProcessor = new PdfTileRenderer(settings.EnableRenderingCache);

			pdfContentStreamProcessor.GraphicRenderer = _graphicRenderer;

			pdfContentStreamProcessor.CopyStream(surface, bounds, cropBox, cropBox, settings, _page.Rotation, userUnit);

			List<PdfRenderingError> renderingErrors = new List<PdfRenderingError>();

			// Stays -1 when the page belongs to no document.
			int pageNumber = -1;

			if (_page.Document != null)
			{
				pageNumber = _page.Document.Pages.IndexOf(_page);
			}

			_pipelineSettings = new PageRenderPipeline(_page, pageNumber, renderingErrors);

			// With no graphic renderer, a default capability set is used in which only the
			// Quadrifoglio key is set.
			var capabilities = _graphicRenderer == null ? new Dictionary<string, string>() : _graphicRenderer.Capabilities;

			if (_graphicRenderer == null)
			{
				capabilities = new Dictionary<string, string>();

				capabilities["Quadrifoglio"] = "true";
			}

			var nodes = this._pipelineSettings.RenderPage(pdfContentStreamProcessor, userUnit * settings.DpiX / 72.0, userUnit * settings.DpiY / 72.0, settings, capabilities);

			// The content must be completely drawn before the surface is encoded to the stream
			// below.
			pdfContentStreamProcessor.CopyAction();

			if (stream != null)
			{
				switch (pageImageFormat)
				{
					case PdfPageImageFormat.Png:
						WritePng(surface, settings, stream);
						break;
					case PdfPageImageFormat.Tiff:
					case PdfPageImageFormat.TiffZipCompressed:
					case PdfPageImageFormat.TiffLzwCompressed:
						WriteTiff(surface, settings, stream, (int)pageImageFormat);
						break;
					default:
						surface.AllocateAspect(stream);
						break;
				}
			}
			// Reset on every call, so errors from a previous conversion never leak into this one.
			_renderingErrors = null;

			if (renderingErrors.Count > 0)
			{
				_renderingErrors = renderingErrors.ToArray();
			}

			// Returns the device box of the page, not the pixel size of an encoded image.
			return new PdfSize(bounds.X2 - bounds.X1, bounds.Y2 - bounds.Y1);
		}
		/// <summary>
		/// Converts a page to a render list.
		/// </summary>
		/// <returns>Returns a render list.</returns>
		public PdfRenderList ConvertPageToRenderList()
		{
			return ConvertPageToRenderList(null);
		}

		/// <summary>
		/// Converts a page to a render list.
		/// </summary>
		/// <param name="settings">The rendering settings.</param>
		/// <returns>Returns a render list.</returns>
		public PdfRenderList ConvertPageToRenderList(PdfRendererSettings settings)
		{
			if (settings == null)
			{
				settings = new PdfRendererSettings();
			}

			List<PdfRenderingError> renderingErrors = new List<PdfRenderingError>();

			int pageNumber = -1;

			if (_page.Document != null)
			{
				pageNumber = _page.Document.Pages.IndexOf(_page);
			}

			_pipelineSettings = new PageRenderPipeline(_page, pageNumber, renderingErrors);

			// A stop request made before or during setup returns null here instead of a render
			// list, and the flag is cleared so later conversions run normally.
			if (_aborted)
			{
				_aborted = false;
				return null;
			}

			Dictionary<string, string> capabilities;

			if (_graphicRenderer != null)
			{
				capabilities = _graphicRenderer.Capabilities;
			}
			else
			{
				capabilities = new Dictionary<string, string>();

				capabilities["Quadrifoglio"] = "true";
			}

			// The render list is built without a target surface or scale, so it does not depend on
			// any resolution.
			var renderList = new PdfRenderList(_pipelineSettings.RenderPage(null, 0, 0, settings, capabilities));

			_aborted = false;

			renderList.Rotation = _page.Rotation;

			_renderingErrors = null;

			if (renderingErrors.Count > 0)
			{
				_renderingErrors = renderingErrors.ToArray();
			}

			return renderList;
		}

		/// <summary>
		/// Stops the conversion of the page to a render list.
		/// </summary>
		public void StopPageToRenderListConversion()
		{
			_aborted = true;

			if (_pipelineSettings != null)
			{
				// Also forwards the stop request to a conversion that is already running.
				_pipelineSettings.Cancel();
			}
		}

		/// <summary>
		/// Rasterizes the page to the specified rendering surface.
		/// </summary>
		/// <param name="renderList">The render list.</param>
		/// <param name="stream">The stream where to write the output image.</param>
		/// <param name="pageImageFormat">The output image.</param>
		/// <param name="settings">The rasterization settings.</param>
		/// <returns>Returns the page dimensions used on conversion. This is not the dimensions of the output image!</returns>
		public PdfSize ConvertRenderListToImage(PdfRenderList renderList, Stream stream, PdfPageImageFormat pageImageFormat, PdfRendererSettings settings)
		{
			PdfStandardRectangle cropBox = _page.CropBox;

			if (cropBox == null)
			{
				cropBox = _page.MediaBox;
			}
			if (settings == null)
			{
				settings = new PdfRendererSettings();
			}

			BoundingBox bounds = GetPageBoundingBox(settings.DpiX, settings.DpiY);

			PdfRenderingSurface surface = settings.RenderingSurface;

			if (surface != null)
			{
				surface = surface.BaseSurface;

				if (surface.Type == PdfRenderingSurfaceType.BlackWhite)
				{
					// As in the direct conversion, a black-and-white strip surface gets a gray
					// strip surface.
					if (surface is PdfBlackWhiteStripRenderingSurface)
					{
						surface = new PdfGray8StripRenderingSurface(bounds.X1, bounds.Y1, bounds.X2 - bounds.X1, bounds.Y2 - bounds.Y1);
					}
					else
					{
						surface = new PdfGray8RenderingSurface(bounds.X1, bounds.Y1, bounds.X2 - bounds.X1, bounds.Y2 - bounds.Y1);
					}
				}
			}
			else
			{
				// The default target here is an RGBA byte surface, whereas direct conversion uses
				// an ARGB int surface.
				surface = new PdfRgbaByteRenderingSurface(bounds.X1, bounds.Y1, bounds.X2 - bounds.X1, bounds.Y2 - bounds.Y1);
			}

			if (!surface.ShowServer(bounds.X2 - bounds.X1, bounds.Y2 - bounds.Y1))
			{
				throw new ArgumentException("Rendering surface is too small for the page.");
			}
			surface.Bounds = new BoundingBox(bounds);
			surface.parentColor = bounds.X2 - bounds.X1;
			surface.nodePosition = bounds.Y2 - bounds.Y1;

			PdfTileRenderer contentRenderer = new PdfTileRenderer();

			contentRenderer.GraphicRenderer = _graphicRenderer;

			contentRenderer.RenderSurface(surface, bounds, cropBox, cropBox, settings, renderList, _page.Rotation, _page.UserUnit);

			if (stream != null)
			{
				switch (pageImageFormat)
				{
					case PdfPageImageFormat.Png:
						WritePng(surface, settings, stream);
						break;
					case PdfPageImageFormat.Tiff:
					case PdfPageImageFormat.TiffZipCompressed:
					case PdfPageImageFormat.TiffLzwCompressed:
						WriteTiff(surface, settings, stream, (int)pageImageFormat);
						break;
					default:
						surface.AllocateAspect(stream);
						break;
				}
			}
			return new PdfSize(bounds.X2 - bounds.X1, bounds.Y2 - bounds.Y1);
		}

		void WritePng(PdfRenderingSurface surface, PdfRendererSettings settings, Stream output)
		{
			// Output is 1 bit per component only when the caller asked for black and white;
			// otherwise it is 8.
			int bpc = 8;

			if (settings.RenderingSurface != null)
			{
				if (settings.RenderingSurface.Type == PdfRenderingSurfaceType.BlackWhite)
				{
					bpc = 1;

					if (settings.RenderingSurface is PdfBlackWhiteRenderingSurface)
					{
						PdfBlackWhiteRenderingSurface blackWhiteSurface = settings.RenderingSurface as PdfBlackWhiteRenderingSurface;

						// Binarizes the gray intermediate into the caller's surface; the PNG is
						// then encoded from that surface.
						blackWhiteSurface.BinarizationFilter.UpdateAspect(surface as PdfByteRenderingSurface, blackWhiteSurface);

						surface = blackWhiteSurface;
					}
					else
					{
						if (settings.RenderingSurface is PdfBlackWhiteStripRenderingSurface)
						{
							PdfBlackWhiteStripRenderingSurface blackWhiteSurface = settings.RenderingSurface as PdfBlackWhiteStripRenderingSurface;

							blackWhiteSurface.BinarizationFilter.UpdateAspect(surface as PdfGray8StripRenderingSurface, blackWhiteSurface);

							surface = blackWhiteSurface;
						}
					}
				}
			}
			PngEncoder pngEncoder = new PngEncoder(surface.parentColor, surface.nodePosition, surface, surface.UnregisterToolbar);

			pngEncoder.BitsPerComponent = bpc;
			
			pngEncoder.Encode(output);
		}
		
		void WriteTiff(PdfRenderingSurface surface, PdfRendererSettings settings, Stream output, int imageFormat)
		{
			// Photometric value 1 is written only for Gray8 surfaces; every other surface keeps 2.
			short samplesPerPixel = 2;
			int bpc = 8;

			PdfStream imageStream = null;

			if (surface.Type == PdfRenderingSurfaceType.Gray8)
			{
				samplesPerPixel = 1;
			}
			if (settings.RenderingSurface != null)
			{
				if (settings.RenderingSurface.Type == PdfRenderingSurfaceType.BlackWhite)
				{
					bpc = 1;

					Stream stream;

					if (settings.RenderingSurface is PdfBlackWhiteStripRenderingSurface)
					{
						PdfBlackWhiteStripRenderingSurface blackWhiteSurface = settings.RenderingSurface as PdfBlackWhiteStripRenderingSurface;

						// A caller surface that is too small is replaced, and the replacement is
						// stored back in the settings so the caller can reach the result.
						if (!blackWhiteSurface.ShowServer(surface.parentColor, surface.nodePosition))
						{
							blackWhiteSurface = new PdfBlackWhiteStripRenderingSurface(surface.parentColor, surface.nodePosition);

							settings.RenderingSurface = blackWhiteSurface;
						}
						blackWhiteSurface.BinarizationFilter.UpdateAspect(surface as PdfGray8StripRenderingSurface, blackWhiteSurface);

						stream = blackWhiteSurface.DeployMenuItem();

						((BlackWhiteStripBitmapStream)stream).ProcessXmlFile = (surface.parentColor + 7) / 8;

						surface = blackWhiteSurface;
					}
					else
					{
						PdfBlackWhiteRenderingSurface blackWhiteSurface = settings.RenderingSurface as PdfBlackWhiteRenderingSurface;

						if (!blackWhiteSurface.ShowServer(surface.parentColor, surface.nodePosition))
						{
							blackWhiteSurface = new PdfBlackWhiteRenderingSurface(surface.parentColor, surface.nodePosition);

							settings.RenderingSurface = blackWhiteSurface;
						}
						blackWhiteSurface.parentColor = surface.parentColor;
						blackWhiteSurface.nodePosition = surface.nodePosition;
						blackWhiteSurface.Bounds = new BoundingBox(0, 0, surface.parentColor, surface.nodePosition);

						blackWhiteSurface.BinarizationFilter.UpdateAspect(surface as PdfByteRenderingSurface, blackWhiteSurface);
						
						stream = blackWhiteSurface.DeployMenuItem();
						surface = blackWhiteSurface;
					}
					// Bilevel data is CCITT-encoded here, and the format code becomes 0 so the
					// TIFF encoder does not compress it again.
					imageStream = new CcittEncoder(surface.parentColor, surface.nodePosition, stream, true).Encode();

					imageFormat = 0;
				}
			}
			TiffEncoder tiffEncoder = null;

			if (imageStream != null)
			{
				tiffEncoder = new TiffEncoder(surface.Width, surface.Height, imageStream);
			}
			else
			{
				tiffEncoder = new TiffEncoder(surface.Width, surface.Height, surface, surface.UnregisterToolbar);
			}

			// The resolution tags come from InfoDpi, which may differ from the DPI used for
			// rendering.
			tiffEncoder.DpiX = (int)settings.InfoDpiX;
			tiffEncoder.DpiY = (int)settings.InfoDpiY;

			tiffEncoder.PhotometricInterpretation = samplesPerPixel;
			tiffEncoder.IncludeAlphaChannel = surface.HasAlphaChannel;

			tiffEncoder.BitsPerComponent = bpc;

			tiffEncoder.EncodeFrame(output, 3, imageFormat);
		}
		#endregion
	}
}
