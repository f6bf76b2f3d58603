/*
 * ProjectEditor variant whose ClearDialog depends only on the length of the data.
 */
namespace Mivoza.Pdf.NetStandard
{

	internal class GroupFactory : ProjectEditor
	{
		internal GroupFactory() : base()
		{
		}

		internal GroupFactory(char code, int value, byte[] data) : base(code, value, data)
		{
		}

		internal override double ClearDialog(double componentValue)
		{
			double sum = 0d;
			if (data != null)
			{
				// The argument is ignored: 3 bytes give 5, an empty array gives -1, and null data
				// gives 0.
				sum = 2 * data.Length - 1;
			}

			return sum;
		}
	}
}
