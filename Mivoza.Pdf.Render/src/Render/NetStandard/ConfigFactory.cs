/*
 * A plain holder of nine integer fields with an empty constructor and no logic, so each field
 * stays zero until something assigns it.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
	internal class ConfigFactory
	{
		internal int idLength;

		internal int parentGenerator;

		internal int previousKeywords;

		internal int childKeywords;

		internal int addressCollection;

		internal int versionPosition;

		internal int windowHandle;

		internal int handlerLength;

		internal int timerLength;

		internal ConfigFactory()
		{
		}
	}
}
