namespace Mivoza.Pdf.NetStandard
{
	internal class ConnectionOptions
	{
		/// <summary>
		/// Disable default constructor.
		/// </summary>
		protected ConnectionOptions()
		{
		}

		private static int Multiply(int a, int b, int[] log, int[] alogtable, int fieldSize)
		{
			if (a == 0 || b == 0)
				return 0;

			int loga = log[a];
			int logb = log[b];
			int sum = loga + logb;
			return alogtable[sum % (fieldSize - 1)];
		}

		/// <summary>
		/// Computes the error correction bytes for a data message.
		/// </summary>
		/// <param name="message">Data message.</param>
		/// <param name="correctionSize">Amount of error correction bytes.</param>
		/// <param name="fieldSize">Finite field size.</param>
		/// <param name="primitivePolynomial">Finite field primitive polynomial.</param>
		/// <returns>Error correction bytes.</returns>
		public static byte[] ComputeErrorCorrection(byte[] message, int correctionSize, int fieldSize, int primitivePolynomial)
		{
			return ComputeErrorCorrection(message, message.Length, correctionSize, fieldSize, primitivePolynomial);
		}

		/// <summary>
		/// Computes the error correction bytes for a data message.
		/// </summary>
		/// <param name="data">Data message.</param>
		/// <param name="messageLength">Data message length.</param>
		/// <param name="correctionSize">Amount of error correction bytes.</param>
		/// <param name="fieldSize">Finite field size.</param>
		/// <param name="primitivePolynomial">Finite field primitive polynomial.</param>
		/// <returns>Error correction bytes.</returns>
		public static byte[] ComputeErrorCorrection(byte[] data, int messageLength, int correctionSize, int fieldSize, int primitivePolynomial)
		{
			int[] log = new int[fieldSize];
			int[] alogtable = new int[fieldSize];

			log[0] = 1 - fieldSize;
			alogtable[0] = 1;

			for (int i = 1; i < fieldSize; ++i)
			{
				alogtable[i] = alogtable[i - 1] * 2;

				if (alogtable[i] >= fieldSize)
					alogtable[i] = alogtable[i] ^ primitivePolynomial;

				log[alogtable[i]] = i;
			}

			int[] generator = new int[correctionSize + 1];

			generator[0] = 1;
			for (int i = 1; i <= correctionSize; ++i)
				generator[i] = 0;

			for (int i = 1; i <= correctionSize; ++i)
			{
				generator[i] = generator[i - 1];

				for (int j = i - 1; j >= 1; --j)
				{
					generator[j] = generator[j - 1] ^ Multiply(generator[j], alogtable[i], log, alogtable, fieldSize);
				}

				generator[0] = Multiply(generator[0], alogtable[i], log, alogtable, fieldSize);
			}

			byte[] result = new byte[correctionSize + 1];

			for (int i = 0; i < messageLength; ++i)
			{
				int value = result[0] ^ data[i];

				for (int j = 0; j < correctionSize; ++j)
				{
					result[j] = (byte)(result[j + 1] ^ Multiply(value, generator[correctionSize - j - 1], log, alogtable, fieldSize));
				}
			}

			return result;
		}

		/// <summary>
		/// Computes the error correction values for a data message.
		/// </summary>
		/// <param name="data">Data message.</param>
		/// <param name="messageLength">Data message length.</param>
		/// <param name="correctionSize">Amount of error correction values.</param>
		/// <param name="fieldSize">Finite field size.</param>
		/// <param name="primitivePolynomial">Finite field primitive polynomial.</param>
		/// <returns>Error correction values.</returns>
		public static short[] ComputeErrorCorrection(short[] data, int messageLength, int correctionSize, int fieldSize, int primitivePolynomial)
		{
			int[] log = new int[fieldSize];
			int[] alogtable = new int[fieldSize];

			log[0] = 1 - fieldSize;
			alogtable[0] = 1;

			for (int i = 1; i < fieldSize; ++i)
			{
				alogtable[i] = alogtable[i - 1] * 2;

				if (alogtable[i] >= fieldSize)
					alogtable[i] = alogtable[i] ^ primitivePolynomial;

				log[alogtable[i]] = i;
			}

			int[] generator = new int[correctionSize + 1];

			generator[0] = 1;
			for (int i = 1; i <= correctionSize; ++i)
				generator[i] = 0;

			for (int i = 1; i <= correctionSize; ++i)
			{
				generator[i] = generator[i - 1];

				for (int j = i - 1; j >= 1; --j)
				{
					generator[j] = generator[j - 1] ^ Multiply(generator[j], alogtable[i], log, alogtable, fieldSize);
				}

				generator[0] = Multiply(generator[0], alogtable[i], log, alogtable, fieldSize);
			}

			short[] result = new short[correctionSize + 1];

			for (int i = 0; i < messageLength; ++i)
			{
				int value = result[0] ^ data[i];

				for (int j = 0; j < correctionSize; ++j)
				{
					result[j] = (short)(result[j + 1] ^ Multiply(value, generator[correctionSize - j - 1], log, alogtable, fieldSize));
				}
			}

			return result;
		}
	}
}
