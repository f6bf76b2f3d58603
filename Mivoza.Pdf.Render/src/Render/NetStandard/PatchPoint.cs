using Mivoza.Pdf;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;

namespace Mivoza.Pdf.Render.NetStandard
{
	/// <summary>
	/// Holds a pair of doubles. X reads and writes the first value and Y the
	/// second.
	/// </summary>
	internal class PatchPoint
	{
		private double first;

		private double second;

		/// <summary>
		/// Both values stay zero until they are set.
		/// </summary>
		internal PatchPoint()
		{

		}

		internal PatchPoint(double first, double second)
		{
			this.first = first;
			this.second = second;
		}

		internal double X
		{
			get { return first; }
			set { first = value; }
		}

		internal double Y
		{
			get { return second; }
			set { second = value; }
		}
	}
}
