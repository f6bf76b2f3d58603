/*
 * Extends ClientContext so that, after the base class performs a drawing or state operation, the
 * tile renderer receives the inherited parentGenerator and the stored settings through
 * renderer.DetachBitmap. parentGenerator is then reset to the inherited idLength. Most overrides
 * run the base call, the notification and the reset unconditionally. SearchServer and ExitDisk do
 * nothing at all unless graphicsState.ExitAssistant is set. ClearImage and SortNetwork always run
 * the base, but notify only when parentGenerator no longer equals idLength. ExtractDirectory also
 * returns the base result after the reset.
 */
using System.ComponentModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.Fonts;


namespace Mivoza.Pdf.Render.NetStandard {
	/// <summary>
	///     A client context that notifies the tile renderer after each drawing operation.
	/// </summary>
	internal class AspectDesigner : ClientContext {
		/// <summary>
		///     The renderer settings.
		/// </summary>
		private PdfRendererSettings settings;
		/// <summary>
		///     The renderer.
		/// </summary>
		private PdfTileRenderer renderer;

		/// <summary>
		/// Both references are kept as given; the renderer must be non-null before any drawing call
		/// reaches a notifying override.
		/// </summary>
		internal AspectDesigner( PdfTileRenderer renderer, PdfRendererSettings settings ) {
			this.renderer = renderer;
			this.settings = settings;
		}

		#region Instance Methods

		/// <summary>
		/// The order matters. The base call runs first, so the renderer receives parentGenerator as
		/// that operation left it. The reset afterwards puts the field back to idLength, which is
		/// the value ClearImage and SortNetwork compare against to decide whether anything is
		/// pending.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		internal override void AddStore( GraphicPath path, PdfRenderingGraphicsState graphicsState, PdfMatrix transform ) {
			base.AddStore( path, graphicsState, transform );
			renderer.DetachBitmap( this.parentGenerator, this.settings );

			// Reassigning the field does not alter the object already handed to the renderer on
			// the line above.
			this.parentGenerator = this.idLength;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		internal override void UnregisterResource( GraphicPath path, PdfRenderingGraphicsState graphicsState, PdfMatrix transform, PdfFillMode fillMode, bool flag ) {
			base.UnregisterResource( path, graphicsState, transform, fillMode, flag );
			this.renderer.DetachBitmap( this.parentGenerator, this.settings );

			this.parentGenerator = this.idLength;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		internal override void ReplaceBookmark( GraphicPath path, PdfRenderingGraphicsState graphicsState, PdfMatrix transform, PdfFillMode fillMode, bool flag ) {
			base.ReplaceBookmark( path, graphicsState, transform, fillMode, flag );
			this.renderer.DetachBitmap( this.parentGenerator, this.settings );

			this.parentGenerator = this.idLength;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		internal override void QuoteActivity( GraphicPath path, PdfRenderingGraphicsState graphicsState, PdfMatrix transform ) {
			base.QuoteActivity( path, graphicsState, transform );
			renderer.DetachBitmap( this.parentGenerator, this.settings );

			this.parentGenerator = this.idLength;
		}

		/// <summary>
		/// This parameterless DetachBitmap overrides the base member; the call inside is the
		/// renderer's own two-argument DetachBitmap, not a recursive call.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		internal override void DetachBitmap() {
			base.DetachBitmap();
			renderer.DetachBitmap( parentGenerator, settings );

			parentGenerator = idLength;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		internal override void OpenTreeNode( GraphicShading shading, PdfRenderingGraphicsState graphicsState, PdfMatrix transform, bool flag ) {
			base.OpenTreeNode( shading, graphicsState, transform, flag );
			this.renderer.DetachBitmap( this.parentGenerator, this.settings );

			this.parentGenerator = this.idLength;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		internal override void OpenEmulator( GraphicImage image, PdfRenderingGraphicsState graphicsState, PdfMatrix transform ) {
			base.OpenEmulator( image, graphicsState, transform );
			renderer.DetachBitmap( this.parentGenerator, this.settings );

			this.parentGenerator = this.idLength;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		internal override void ListWindow( GraphicImage image, PdfRenderingGraphicsState graphicsState, PdfMatrix transform ) {
			base.ListWindow( image, graphicsState, transform );
			renderer.DetachBitmap( this.parentGenerator, this.settings );

			this.parentGenerator = this.idLength;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		internal override void DeleteSelection( GraphicImage image, PdfRenderingGraphicsState graphicsState, PdfMatrix transform ) {
			base.DeleteSelection( image, graphicsState, transform );
			renderer.DetachBitmap( this.parentGenerator, this.settings );

			this.parentGenerator = this.idLength;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		internal override void FormatMenuItem( GraphicImage image, PdfRenderingGraphicsState graphicsState, PdfMatrix transform ) {
			base.FormatMenuItem( image, graphicsState, transform );
			renderer.DetachBitmap( this.parentGenerator, this.settings );

			this.parentGenerator = this.idLength;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		internal override void SplitStore( GraphicPattern pattern, PdfRenderingGraphicsState graphicsState, PdfMatrix transform ) {
			base.SplitStore( pattern, graphicsState, transform );
			renderer.DetachBitmap( this.parentGenerator, this.settings );

			this.parentGenerator = this.idLength;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		internal override void RebuildContext( GraphicPattern pattern ) {
			base.RebuildContext( pattern );
			renderer.DetachBitmap( parentGenerator, settings );

			parentGenerator = this.idLength;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		internal override void RemoveActivator( GraphicPath path, PdfRenderingGraphicsState graphicsState, PdfMatrix transform, bool flag ) {
			base.RemoveActivator( path, graphicsState, transform, flag );
			this.renderer.DetachBitmap( this.parentGenerator, this.settings );

			this.parentGenerator = this.idLength;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		internal override void SearchServer( double[] matrix, PdfRenderingGraphicsState graphicsState ) {
			// A null ExitAssistant drops the call entirely: the base does not run, the renderer is
			// not notified and parentGenerator keeps its current value.
			if ( graphicsState.ExitAssistant != null ) {
				base.SearchServer( matrix, graphicsState );
				renderer.DetachBitmap( this.parentGenerator, settings );

				this.parentGenerator = this.idLength;
			}
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		internal override void ExitDisk( PdfRenderingGraphicsState graphicsState ) {
			// Same guard as SearchServer: without an ExitAssistant, ExitDisk is a no-op.
			if ( graphicsState.ExitAssistant != null ) {
				base.ExitDisk( graphicsState );
				renderer.DetachBitmap( parentGenerator, settings );

				parentGenerator = this.idLength;
			}
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		internal override void ClearImage( double[] matrix, PdfRenderingGraphicsState graphicsState ) {
			base.ClearImage( matrix, graphicsState );
			// Here the base always runs, but the notification fires only when parentGenerator
			// compares unequal to idLength; if the last operation already reset it, nothing is
			// sent.
			if ( this.parentGenerator != this.idLength ) {
				renderer.DetachBitmap( this.parentGenerator, settings );

				this.parentGenerator = this.idLength;
			}
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		internal override void SortNetwork( PdfRenderingGraphicsState graphicsState ) {
			base.SortNetwork( graphicsState );
			// Same change test as ClearImage, applied after the base SortNetwork.
			if ( parentGenerator != this.idLength ) {
				renderer.DetachBitmap( parentGenerator, settings );

				parentGenerator = this.idLength;
			}
		}

		/// <summary>
		/// The transparency group goes only to the base; the renderer gets the same two arguments
		/// as in the other overrides.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		internal override void ClearDatabase( double[] matrix, PdfRenderingGraphicsState graphicsState, PdfMatrix transform, PdfTransparencyGroup group ) {
			base.ClearDatabase( matrix, graphicsState, transform, group );
			this.renderer.DetachBitmap( this.parentGenerator, this.settings );

			this.parentGenerator = this.idLength;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		internal override void JoinBitmap() {
			base.JoinBitmap();
			renderer.DetachBitmap( parentGenerator, settings );

			parentGenerator = idLength;
		}

		/// <summary>
		/// Unlike its neighbours this override has no EditorBrowsable attribute, which affects only
		/// editor listing; its behaviour is the usual notify-then-reset.
		/// </summary>
		internal override void DisposeWindow( PdfRenderingGraphicsState graphicsState, PdfMatrix transform ) {
			base.DisposeWindow( graphicsState, transform );
			renderer.DetachBitmap( this.parentGenerator, settings );

			this.parentGenerator = this.idLength;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		internal override int ExtractDirectory( PdfStream stream, PdfRenderingGraphicsState graphicsState, PdfMatrix transform, PdfMatrix additionalTransform ) {
			// The base result is captured first and returned only after the notification and
			// reset, so the renderer is already updated when the caller sees the value.
			int result = base.ExtractDirectory( stream, graphicsState, transform, additionalTransform );
			this.renderer.DetachBitmap( this.parentGenerator, this.settings );

			this.parentGenerator = this.idLength;
			return result;
		}

		/// <summary>
		/// Glyph drawing through SaveStore notifies the renderer after each call, just as path and
		/// image operations do.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		internal override void SaveStore( GlyphDisplayContext context ) {
			base.SaveStore( context );
			renderer.DetachBitmap( parentGenerator, settings );

			parentGenerator = this.idLength;
		}

		#endregion
	}
}
