/*
 * A named print configuration whose pages are given as one string.
 */
namespace DrabeRia.Common.Contracts.Template.Dtos
{
	public class PrintConfigDto
	{
		public string Name { get; set; }
		public string Pages { get; set; }
	}
}
