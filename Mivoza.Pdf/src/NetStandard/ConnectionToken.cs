/*
 * Computes a width for this token from the number of stored data entries alone, independent of the
 * size passed in.
 */
namespace Mivoza.Pdf.NetStandard
{
	internal class ConnectionToken : TreeNodeSerializer
	{
		#region Constructors...

		internal ConnectionToken()
			: base()
		{
		}

		internal ConnectionToken(char character, int value, byte[] data)
			: base(character, value, data)
		{
		}

		#endregion

		#region Methods...

		internal override double ProcessView(double size)
		{
			// Get the data length.
			double length = 0.0;
			if (userDataCollection != null)
			{
				// For example, five entries give 2 * 5 - 1 = 9; null data leaves the width at 0.
				length = (2 * userDataCollection.Length) - 1;
			}

			// Get the width.
			return length;
		}
		#endregion
	}
}
