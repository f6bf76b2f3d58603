using System;

namespace Mivoza.Pdf.Render.NetStandard {
	internal class ControlSettings {
		private int counter;
		private int width;
		private int mode;
		private bool flag;
		private int newVector;
		private int[] weights;

		#region Class Methods

		public ControlSettings()
		{
		}

		internal int ReplaceBookmark {
			get {
				return counter;
			}
			set {
				counter = value;
			}
		}

		internal int QuoteActivity {
			get {
				return width;
			}
			set {
				width = value;
			}
		}

		internal int DetachBitmap {
			get {
				return mode;
			}
			set {
				mode = value;
			}
		}

		internal bool OpenTreeNode {
			get {
				return flag;
			}
			set {
				flag = value;
			}
		}

		internal int OpenEmulator {
			get {
				return newVector;
			}
			set {
				newVector = value;
			}
		}

		internal int[] ListWindow {
			get {
				return weights;
			}
			set {
				weights = value;
			}
		}

		internal static ControlSettings DeleteSelection( AddinLayout filter, int sourceLength, double destinationLength, int count, int mode, bool flag )
		{
			int width;

			if ( sourceLength > destinationLength )
			{
				// When shrinking, the window grows with the ratio: support 2 and 100 -> 50 pixels
				// gives ceil(2*2*100/50) = 8; it is never wider than the source.
				width = (int)Math.Ceiling( 2 * filter.DetachBitmap * sourceLength / destinationLength );
				if ( width > sourceLength )
					width = sourceLength;
			}
			else
				width = 2 * filter.DetachBitmap;

			// The layout is one header slot holding count, then count offsets, then per
			// destination [start, length, weights...], plus room for the circular copy; each block
			// takes width + 3 ints.
			ControlSettings weights = new ControlSettings { ReplaceBookmark = -1, QuoteActivity = width, ListWindow = new int[1 + ( width + 3 ) * ( count + 1 )] };

			weights.ListWindow[0] = count;
			weights.DetachBitmap = mode;
			weights.OpenTreeNode = flag;

			return weights;
		}

		internal static void FormatMenuItem( ControlSettings settings, int index )
		{
			settings.ReplaceBookmark++;
			settings.OpenEmulator = 1;

			int offset;

			// The first block starts right after the offset table; each later block follows the
			// previous one's 2 header ints and its weights.
			if ( index == 0 )
				offset = settings.ListWindow[0];
			else
			{
				offset = settings.ListWindow[index - 1];
				offset += 2 + settings.ListWindow[offset + 1];
			}

			settings.ListWindow[index] = offset;
			settings.ListWindow[offset] = 0;
			settings.ListWindow[offset + 1] = 0;
		}

		//Adds the weight of a source pixel to the neighborhood of a destination pixel.
		internal static void SplitStore( ControlSettings settings, int destinationIndex, int sourceIndex, AddinLayout filter, double offset, double filterScale, double weightScale, int sourceLength, double destinationLength )
		{
			//The weights are kept in a weight vector, preceded by the index of the first source pixel
			//and the number of contiguous weights in the vector.
			double distance = destinationIndex - offset + 0.5 - ( sourceIndex + 0.5 ) * destinationLength / sourceLength;
			distance *= filterScale;
			if ( distance < 0.0 )
				distance = -distance;

			double weight = filter.OpenTreeNode( distance ) * weightScale;

			int start, length, position;
			// Weights are fixed point with 256 as 1.0, rounded to the nearest integer.
			int value = (int)( 256.0 * weight + 0.5 );

			if ( value == 0 )
				return; //When no weight, nothing to do, exit

			// Taps outside the source are clamped to the edge pixel with a zero weight, so the
			// range widens to the edge without adding weight.
			if ( sourceIndex < 0 )
			{
				sourceIndex = 0;
				value = 0;
			}
			else if ( sourceIndex >= sourceLength )
			{
				sourceIndex = sourceLength - 1;
				value = 0;
			}

			if ( settings.OpenEmulator != 0 )
			{
				//Create a new weight vector
				settings.OpenEmulator = 0;
				position = settings.ListWindow[destinationIndex];
				settings.ListWindow[position] = sourceIndex;
				settings.ListWindow[position + 1] = 0;
			}

			position = settings.ListWindow[destinationIndex];
			start = settings.ListWindow[position++];
			length = settings.ListWindow[position++];

			//If the source pixel lies before the range, shift the weights over to make space for the new weight.
			while ( sourceIndex < start )
			{
				for ( int i = length; i > 0; i-- )
					settings.weights[ position + i ] = settings.weights[ position + i - 1 ];

				settings.weights[position] = 0;
				start--;
				length++;
				settings.weights[position - 2] = start;
				settings.weights[position - 1] = length;
			}

			//If the source pixel lies after the range, increase the range to make space for the new weight.
			if ( sourceIndex - start >= length )
			{
				// length is bumped before it is compared, so every new gap slot is zeroed and only
				// the last slot receives the value.
				while ( sourceIndex - start >= ( length = length + 1 ) )
					settings.weights[position + length - 1] = 0;

				settings.weights[position + sourceIndex - start] = value;

				settings.weights[position - 1] = length;
			}
			else
				settings.weights[position + sourceIndex - start] += value;
		}

		/// <summary>
		/// Rotates a block into a buffer indexed by source position modulo width, padded to full
		/// width and kept inside the source, so a ring of width rows can be indexed directly.
		/// </summary>
		internal static void RebuildContext( ControlSettings settings, int index, int sourceLength )
		{
			int position = settings.ListWindow[index];
			int start = settings.ListWindow[position++];
			int length = settings.ListWindow[position++];
			int width = settings.QuoteActivity;

			//Copy the weights to the space right of the weight vector.
			int copy = position + width;
			int i = 0;
			for ( ; i < length; i++ )
				settings.ListWindow[copy + i] = settings.ListWindow[position + i];

			//Zero out the rest of the copied weights.
			int shift = 0;
			if ( length < width )
			{
				Array.Clear( settings.ListWindow, copy + length, width - length );
				length = width;
				if ( start + length > sourceLength )
				{
					shift = start + length - sourceLength;
					start = sourceLength - length;
					settings.weights[position - 2] = start;
				}

				settings.weights[position - 1] = length;
			}

			//Copy the weights back into the weight vector as a circular buffer.
			i = 0;
			for ( ; i < length; i++ )
				settings.weights[position + ( start + i + shift ) % width] = settings.weights[copy + i];
		}

		internal static void RemoveActivator( ControlSettings settings, int index, int count )
		{
			//Normalize the weights of the neighborhood so that they add up to 256.
			int position;
			int length;
			int sum = 0;
			int max = -256;
			int maxPosition = 0;

			position = settings.ListWindow[index];
			position++;
			{
				length = settings.ListWindow[position++];
				for ( int i = 0; i < length; i++ )
				{
					int weight = settings.ListWindow[position++];
					sum += weight;
					if ( weight > max )
					{
						max = weight;
						maxPosition = position;
					}
				}
			}

			// Edge blocks whose sum is at most 256 are left alone, because clamped taps there
			// carry zero weight.
			if ( ( index == 0 || index == count - 1 ) && sum <= 256 )
				return;

			// The rounding remainder goes to the largest weight, so the total becomes exactly 256;
			// maxPosition points one past that weight.
			if ( maxPosition - 1 >= 0 )
				settings.ListWindow[maxPosition - 1] += ( 256 - sum );
		}

		internal static ControlSettings SearchServer( int sourceLength, double offset, double destinationLength, AddinLayout filter, int circular, int count, int mode, bool flag ) {
			ControlSettings settings;
			double filterScale;
			double weightScale;

			// When shrinking, the kernel is stretched by the inverse ratio and weightScale sums
			// the taps near 256; when enlarging, the kernel keeps its shape in source pixels and
			// the weights keep full scale.
			if ( destinationLength < sourceLength ) {
				filterScale = 1.0;
				weightScale = destinationLength / sourceLength;
			} else {
				filterScale = sourceLength / destinationLength;
				weightScale = 1.0;
			}

			double radius = destinationLength < sourceLength ? filter.DetachBitmap / weightScale : filter.DetachBitmap;
			settings = DeleteSelection( filter, sourceLength, destinationLength, count, mode, flag );
			if ( settings == null ) {
				return null;
			}

			int destinationIndex, sourceIndex, last;

			for ( destinationIndex = 0; destinationIndex < count; destinationIndex++ ) {
				// This is the destination pixel centre mapped into source coordinates: 2x
				// enlarging gives (0 + 0.5) * 0.5 - 0.5 = -0.25 for destination 0.
				double center = ( destinationIndex - offset + 0.5 ) * sourceLength / destinationLength - 0.5;
				sourceIndex = (int)Math.Ceiling( center - radius );
				last = (int)Math.Floor( center + radius );
				FormatMenuItem( settings, destinationIndex );

				for ( ; sourceIndex <= last; sourceIndex++ )
					SplitStore( settings, destinationIndex, sourceIndex, filter, offset, filterScale, weightScale, sourceLength, destinationLength );

				RemoveActivator( settings, destinationIndex, count );

				if ( circular != 0 )
					RebuildContext( settings, destinationIndex, sourceLength );
			}

			// ReplaceBookmark ends up equal to count, since each FormatMenuItem call adds one from
			// -1.
			settings.ReplaceBookmark++;

			return settings;
		}
		#endregion
	}
}
