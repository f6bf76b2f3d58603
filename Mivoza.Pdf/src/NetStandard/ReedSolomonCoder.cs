namespace Mivoza.Pdf.NetStandard
{
	/// <devdoc>
	///    <para>Provides Reed-Solomon error correction code generation.</para>
	/// </devdoc>
	internal class ReedSolomonCoder
	{
		#region Constructors...

		protected ReedSolomonCoder()
		{
		}

		#endregion

		#region Methods...

		private static int GaloisMultiply(int left, int right, int[] log, int[] antilog, int fieldSize)
		{
			if (left == 0 || right == 0)
			{
				return 0;
			}

			// Exponents add modulo fieldSize - 1 because the nonzero elements form a cyclic group
			// of that order; with fieldSize 256 the sum wraps at 255.
			return antilog[(log[left] + log[right]) % (fieldSize - 1)];
		}

		public static byte[] ConnectPage(byte[] data, int eccLength, int fieldSize, int polynomial)
		{
			return ConnectPage(data, data.Length, eccLength, fieldSize, polynomial);
		}

		public static byte[] ConnectPage(byte[] data, int length, int eccLength, int fieldSize, int polynomial)
		{
			// Computes the error correction codewords for data encoded as 8-bit array.

			int i, j, l;

			// Build the Galois field log and antilog tables.
			int[] exp = new int[fieldSize];
			int[] gf = new int[fieldSize];
			// Slot 0 of the log table holds 1 - fieldSize, so log[0] is never a valid index
			// offset; GaloisMultiply returns 0 for a zero operand before the log table is read.
			exp[0] = 1 - fieldSize;
			gf[0] = 1;
			for (i = 1; i < fieldSize; ++i)
			{
				// Doubling and reducing by the field polynomial whenever the value reaches
				// fieldSize produces successive powers of two, so gf is the antilog table and exp
				// its inverse.
				gf[i] = gf[i - 1] * 2;
				if (gf[i] >= fieldSize)
				{
					gf[i] = gf[i] ^ polynomial;
				}
				exp[gf[i]] = i;
			}

			// Create the reed-solomon generator polynomial.
			var key = new int[eccLength + 1];
			key[0] = 1;
			for (i = 1; i <= eccLength; i++)
			{
				key[i] = 0;
			}

			for (i = 1; i <= eccLength; i++)
			{
				key[i] = key[i - 1];
				// Multiplies the generator by (x - 2^i) in place; j runs downward so each key[j -
				// 1] read is still the value from the previous round.
				for (j = i - 1; j >= 1; j--)
				{
					key[j] = key[j - 1] ^ GaloisMultiply(key[j], gf[i], exp, gf, fieldSize);
				}

				key[0] = GaloisMultiply(key[0], gf[i], exp, gf, fieldSize);
			}

			// The buffer is eccLength + 1 long so output[j + 1] is readable for the last j; only
			// the first eccLength entries hold check codewords, and the final slot stays 0.
			var output = new byte[eccLength + 1];
			for (i = 0; i < length; ++i)
			{
				// Shift-register division of the data by the generator: the feedback term is the
				// leading remainder XOR the next data codeword.
				l = output[0] ^ data[i];
				for (j = 0; j < eccLength; ++j)
				{
					output[j] = (byte)(output[j + 1] ^ GaloisMultiply(l, key[eccLength - j - 1], exp, gf, fieldSize));
				}
			}

			return output;
		}

		public static short[] ConnectPage(short[] data, int length, int eccLength, int fieldSize, int polynomial)
		{
			// Computes the error correction codewords for data encoded as 16-bit array.

			int i, j, l;

			// Build the Galois field log and antilog tables.
			int[] exp = new int[fieldSize];
			int[] gf = new int[fieldSize];
			exp[0] = 1 - fieldSize;
			gf[0] = 1;
			for (i = 1; i < fieldSize; ++i)
			{
				gf[i] = gf[i - 1] * 2;
				if (gf[i] >= fieldSize)
				{
					gf[i] = gf[i] ^ polynomial;
				}
				exp[gf[i]] = i;
			}

			// Create the reed-solomon generator polynomial.
			var key = new int[eccLength + 1];
			key[0] = 1;
			for (i = 1; i <= eccLength; i++)
			{
				key[i] = 0;
			}

			for (i = 1; i <= eccLength; i++)
			{
				key[i] = key[i - 1];
				for (j = i - 1; j >= 1; j--)
				{
					key[j] = key[j - 1] ^ GaloisMultiply(key[j], gf[i], exp, gf, fieldSize);
				}

				key[0] = GaloisMultiply(key[0], gf[i], exp, gf, fieldSize);
			}

			var output = new short[eccLength + 1];
			// Only the first length entries of data are encoded, so callers may pass a larger
			// buffer.
			for (i = 0; i < length; ++i)
			{
				l = output[0] ^ data[i];
				for (j = 0; j < eccLength; ++j)
				{
					output[j] = (short)(output[j + 1] ^ GaloisMultiply(l, key[eccLength - j - 1], exp, gf, fieldSize));
				}
			}

			return output;
		}

		#endregion
	}
}
