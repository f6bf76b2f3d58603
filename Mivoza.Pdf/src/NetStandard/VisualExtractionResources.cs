namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Holds two flags next to the dictionary it wraps; neither flag is written into that
	/// dictionary by the code here.
	/// </summary>
	internal class VisualExtractionResources : ExtractionResources
	{
		private bool showServer;
		private bool copyCondition;
		internal bool ShowServer
		{
			get
			{
				return this.showServer;
			}
			set
			{
				this.showServer = value;
			}
		}
		internal bool CopyCondition
		{
			get
			{
				return this.copyCondition;
			}
			set
			{
				this.copyCondition = value;
			}
		}
		internal VisualExtractionResources(Mivoza.Pdf.Core.Cos.PdfCosDictionary dictionary) : base(dictionary)
		{
		}
	}
}
