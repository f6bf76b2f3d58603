/*
 * Template-wide defaults for field display: background, text and focus colors, font name and size,
 * and alignment.
 */
namespace DrabeRia.Common.Contracts.Template.Dtos
{
	public class DefaultFieldDisplaySettings
	{
		public string BackgroundColor { get; set; }
		public string Color { get; set; }
		public string FocusColor { get; set; }
		public string FontName { get; set; }
		public int FontSize { get; set; }
		public string Align { get; set; }
	}
}
