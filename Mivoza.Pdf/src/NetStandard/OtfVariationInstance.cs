namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Shared state handed from a font to the lookup tables read for it; a positioning lookup
	/// keeps the one it was read with (OtfContextPositioning.OrderConfig, OtfChainingContextPositioning.OrderConfig).
	/// </summary>
	internal class OtfVariationInstance
	{
		internal OtfVariationInstance()
		{
		}
	}
}
