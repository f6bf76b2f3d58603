/*
 * Pairs a support radius with a distance-to-weight kernel delegate and offers six shared kernels,
 * each created on first read: triangle, box and Hermite with radius 1, two-lobe Lanczos and
 * Mitchell with radius 2, and three-lobe Lanczos with radius 3. Each kernel expects a non-negative
 * distance and returns 0 at or beyond its cutoff. DetachBitmap exposes the radius and OpenTreeNode
 * the delegate.
 */
using System;

namespace Mivoza.Pdf.Render.NetStandard {
	internal class AddinLayout {
		/// <summary>
		/// Radius in source pixels; ControlSettings doubles it when sizing a weight vector, so
		/// Lanczos3 gives 6 slots when enlarging.
		/// </summary>
		private int support;
		private RegistryDesigner function;

		#region Class Methods

		private static AddinLayout triangle;
		private static AddinLayout box;
		private static AddinLayout hermite;
		private static AddinLayout lanczos2;
		private static AddinLayout lanczos3;
		private static AddinLayout mitchell;

		internal AddinLayout( int support, RegistryDesigner function ) {
			this.support = support;
			this.function = function;
		}

		internal int DetachBitmap {
			get {
				return support;
			}
			set {
				support = value;
			}
		}

		internal RegistryDesigner OpenTreeNode {
			get {
				return function;
			}
			set {
				function = value;
			}
		}

		internal static AddinLayout OpenEmulator {
			get {
				// Later reads return this same instance, so setting its DetachBitmap or
				// OpenTreeNode changes it for every later reader.
				if ( triangle == null )
					triangle = new AddinLayout( 1, new RegistryDesigner( TriangleFilter ) );
				return triangle;
			}
		}

		internal static AddinLayout ListWindow {
			get {
				if ( box == null )
					box = new AddinLayout( 1, new RegistryDesigner( BoxFilter ) );
				return box;
			}
		}

		internal static AddinLayout DeleteSelection {
			get {
				if ( hermite == null )
					hermite = new AddinLayout( 1, new RegistryDesigner( HermiteFilter ) );
				return hermite;
			}
		}

		internal static AddinLayout FormatMenuItem {
			get {
				if ( lanczos2 == null )
					lanczos2 = new AddinLayout( 2, new RegistryDesigner( Lanczos2Filter ) );
				return lanczos2;
			}
		}

		internal static AddinLayout SplitStore {
			get {
				if ( lanczos3 == null )
					lanczos3 = new AddinLayout( 3, new RegistryDesigner( Lanczos3Filter ) );
				return lanczos3;
			}
		}

		internal static AddinLayout RebuildContext {
			get {
				if ( mitchell == null )
					mitchell = new AddinLayout( 2, new RegistryDesigner( MitchellFilter ) );
				return mitchell;
			}
		}

		//Triangle filter
		private static double TriangleFilter( double x ) {
			if ( x >= 1.0 )
				return 0.0;

			return 1.0 - x;
		}

		//Box filter
		private static double BoxFilter( double x ) {
			// The cutoff is 0.5 although the radius is 1, so only distances below half a pixel get
			// weight 1.
			if ( x >= 0.5 )
				return 0.0;

			return 1.0;
		}

		//Hermite filter
		private static double HermiteFilter( double x ) {
			if ( x >= 1.0 )
				return 0.0;

			// This is 2x³ − 3x² + 1: it gives 1 at x = 0, 0.5 at x = 0.5 and 0 at x = 1.
			return 1.0 + (2.0 * x - 3.0) * x * x;
		}

		//Lanczos filter with 2 lobes
		private static double Lanczos2Filter( double x ) {
			if ( x >= 2.0 )
				return 0.0;

			// At x = 0 the formula would divide 0 by 0, so that distance returns the limit value 1.
			if ( x == 0.0 )
				return 1.0;
			return Math.Sin( Math.PI * x ) * Math.Sin( Math.PI * x / 2.0 ) / (Math.PI * x) / (Math.PI * x / 2.0);
		}

		//Lanczos filter with 3 lobes
		private static double Lanczos3Filter( double x ) {
			if ( x >= 3.0 )
				return 0.0;

			if ( x == 0.0 )
				return 1.0;

			return Math.Sin( Math.PI * x ) * Math.Sin( Math.PI * x / 3.0 ) / (Math.PI * x) / (Math.PI * x / 3.0);
		}

		//Mitchell filter
		private static double MitchellFilter( double x ) {
			if ( x >= 2.0 )
				return 0.0;

			// Outer piece for 1 ≤ x < 2: at x = 1 both pieces give 1/18 and at x = 2 this one
			// reaches 0, so the curve is continuous; x = 0 gives 16/18.
			if ( x >= 1.0 )
				return ((32.0 + x * (-60.0 + x * (36.0 - 7.0 * x))) / 18.0);

			return (16.0 + x * x * (-36.0 + 21.0 * x)) / 18.0;
		}

		#endregion
	}
}
