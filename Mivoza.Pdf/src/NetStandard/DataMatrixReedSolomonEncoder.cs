namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Reed-Solomon error-correction codewords over a binary extension field, built from log and
	/// antilog tables.
	/// </summary>
	internal class DataMatrixReedSolomonEncoder
	{
		protected DataMatrixReedSolomonEncoder()
		{
		}

		/// <summary>
		/// Zero has no logarithm, so it is handled first; exponent sums wrap modulo fieldSize - 1,
		/// the order of the nonzero elements.
		/// </summary>
		private static int Multiply(int x, int y, int[] logTable, int[] expTable, int fieldSize)
		{
			if (x == 0 || y == 0)
				return 0;

			return expTable[(logTable[x] + logTable[y]) % (fieldSize - 1)];
		}

		public static byte[] ComputeErrorCorrection(byte[] data, int eccCount, int fieldSize, int primitive)
		{
			return ComputeErrorCorrection(data, data.Length, eccCount, fieldSize, primitive);
		}

		/// <summary>
		/// fieldSize must be a power of two and primitive a reducing polynomial that includes its
		/// top bit. Only the first dataLength entries of data are used.
		/// </summary>
		public static byte[] ComputeErrorCorrection(byte[] data, int dataLength, int eccCount, int fieldSize, int primitive)
		{
			int[] logTable = new int[fieldSize];
			int[] expTable = new int[fieldSize];
			// Never read as a real logarithm, because Multiply returns before looking up zero.
			logTable[0] = 1 - fieldSize;
			expTable[0] = 1;
			int i = 1;
			while (i < fieldSize)
			{
				// Doubling multiplies by the generator element; a result outside the field is
				// reduced by XOR with the polynomial.
				expTable[i] = expTable[i - 1] * 2;
				if (expTable[i] >= fieldSize)
					expTable[i] = expTable[i] ^ primitive;
				logTable[expTable[i]] = i;
				i++;
			}

			int[] generator = new int[eccCount + 1];
			generator[0] = 1;
			i = 1;
			while (i <= eccCount)
			{
				generator[i] = 0;
				i++;
			}

			i = 1;
            int j;
			// Builds the product of (x + alpha^i) for i = 1..eccCount; generator[eccCount] stays
			// 1.
			while (i <= eccCount)
			{
				generator[i] = generator[i - 1];
				j = i - 1;
				while (j >= 1)
				{
					generator[j] = generator[j - 1] ^ Multiply(generator[j], expTable[i], logTable, expTable, fieldSize);
					j--;
				}
				generator[0] = Multiply(generator[0], expTable[i], logTable, expTable, fieldSize);
				i++;
			}

			// The last slot is never written, so it stays zero and shifts a zero into the
			// remainder each step.
			byte[] ecc = new byte[eccCount + 1];
			i = 0;
			while (i < dataLength)
			{
				// Polynomial long division as a shift register: feedback is the leading remainder
				// term XOR the next data symbol.
				int feedback = ecc[0] ^ data[i];
				j = 0;
				while (j < eccCount)
				{
					ecc[j] = (byte)(ecc[j + 1] ^ Multiply(feedback, generator[((eccCount - j) - 1)], logTable, expTable, fieldSize));
					j++;
				}
				i++;
			}

			return ecc;
		}

		/// <summary>
		/// Same algorithm for fields whose symbols do not fit in a byte.
		/// </summary>
		public static short[] ComputeErrorCorrection(short[] data, int dataLength, int eccCount, int fieldSize, int primitive)
		{
			int[] logTable = new int[fieldSize];
			int[] expTable = new int[fieldSize];
			logTable[0] = 1 - fieldSize;
			expTable[0] = 1;
			int i = 1;
			while (i < fieldSize)
			{
				expTable[i] = expTable[i - 1] * 2;
				if (expTable[i] >= fieldSize)
					expTable[i] = expTable[i] ^ primitive;
				logTable[expTable[i]] = i;
				i++;
			}

			int[] generator = new int[eccCount + 1];
			generator[0] = 1;
			i = 1;
			while (i <= eccCount)
			{
				generator[i] = 0;
				i++;
			}

			i = 1;
            int j;
			while (i <= eccCount)
			{
				generator[i] = generator[i - 1];
				j = i - 1;
				while (j >= 1)
				{
					generator[j] = generator[j - 1] ^ Multiply(generator[j], expTable[i], logTable, expTable, fieldSize);
					j--;
				}
				generator[0] = Multiply(generator[0], expTable[i], logTable, expTable, fieldSize);
				i++;
			}

			short[] ecc = new short[eccCount + 1];
			i = 0;
			while (i < dataLength)
			{
				int feedback = ecc[0] ^ data[i];
				j = 0;
				while (j < eccCount)
				{
					ecc[j] = (short)(ecc[j + 1] ^ Multiply(feedback, generator[((eccCount - j) - 1)], logTable, expTable, fieldSize));
					j++;
				}
				i++;
			}

			return ecc;
		}
	}
}
