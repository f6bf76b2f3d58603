/*
 * Computes Reed-Solomon check symbols over a Galois field of fieldSize elements defined by
 * polynomial. Each Encode call rebuilds the log and exp tables and the generator, then divides the
 * data by the generator with a shift register.
 */
namespace Mivoza.Pdf.NetStandard
{
	internal class ReedSolomonEncoder
	{
		protected ReedSolomonEncoder()
		{
		}

		/// <summary>
		/// Multiplies by adding logarithms modulo fieldSize - 1; zero is handled first because it
		/// has no logarithm.
		/// </summary>
		private static int Multiply(int x, int y, int[] logTable, int[] expTable, int fieldSize)
		{
			if (x == 0 || y == 0)
			{
				return 0;
			}
			return expTable[(logTable[x] + logTable[y]) % (fieldSize - 1)];
		}

		private static int[] BuildGenerator(int eccLength, int fieldSize, int polynomial, out int[] logTable, out int[] expTable)
		{
			logTable = new int[fieldSize];
			expTable = new int[fieldSize];
			logTable[0] = 1 - fieldSize;
			expTable[0] = 1;
			for (int i = 1; i < fieldSize; i++)
			{
				// Doubling with an XOR of polynomial on overflow requires polynomial to contain
				// the fieldSize bit, so that the value falls back below fieldSize.
				int value = expTable[i - 1] * 2;
				if (value >= fieldSize)
				{
					value ^= polynomial;
				}
				expTable[i] = value;
				logTable[value] = i;
			}
			int[] generator = new int[eccLength + 1];
			generator[0] = 1;
			// Multiplies the running product by (x + exp[i]) for i from 1 to eccLength, with
			// generator[k] as the coefficient of x^k. The leading coefficient stays 1, and
			// eccLength must be below fieldSize.
			for (int i = 1; i <= eccLength; i++)
			{
				generator[i] = generator[i - 1];
				for (int j = i - 1; j >= 1; j--)
				{
					generator[j] = generator[j - 1] ^ Multiply(generator[j], expTable[i], logTable, expTable, fieldSize);
				}
				generator[0] = Multiply(generator[0], expTable[i], logTable, expTable, fieldSize);
			}
			return generator;
		}

		public static byte[] Encode(byte[] data, int eccLength, int fieldSize, int polynomial)
		{
			return Encode(data, data.Length, eccLength, fieldSize, polynomial);
		}

		public static byte[] Encode(byte[] data, int dataLength, int eccLength, int fieldSize, int polynomial)
		{
			int[] logTable;
			int[] expTable;
			int[] generator = BuildGenerator(eccLength, fieldSize, polynomial, out logTable, out expTable);
			// The extra last element is never written and stays 0, supplying the zero shifted in
			// at each step. It is returned too, and the first eccLength entries hold the
			// remainder, highest power first.
			byte[] ecc = new byte[eccLength + 1];
			for (int i = 0; i < dataLength; i++)
			{
				int feedback = ecc[0] ^ data[i];
				for (int j = 0; j < eccLength; j++)
				{
					ecc[j] = (byte)(ecc[j + 1] ^ Multiply(feedback, generator[eccLength - j - 1], logTable, expTable, fieldSize));
				}
			}
			return ecc;
		}

		public static short[] Encode(short[] data, int dataLength, int eccLength, int fieldSize, int polynomial)
		{
			int[] logTable;
			int[] expTable;
			int[] generator = BuildGenerator(eccLength, fieldSize, polynomial, out logTable, out expTable);
			short[] ecc = new short[eccLength + 1];
			for (int i = 0; i < dataLength; i++)
			{
				int feedback = ecc[0] ^ data[i];
				for (int j = 0; j < eccLength; j++)
				{
					ecc[j] = (short)(ecc[j + 1] ^ Multiply(feedback, generator[eccLength - j - 1], logTable, expTable, fieldSize));
				}
			}
			return ecc;
		}
	}
}
