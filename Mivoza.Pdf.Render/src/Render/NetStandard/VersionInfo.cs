/*
 * Holds version strings: a three-part base version, and a full version that appends a fourth part.
 */
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Core.Cos;
using System.IO.Compression;

namespace Mivoza.Pdf.Render.NetStandard
{
	class VersionInfo
	{
		private const string BaseVersion = "12.1.0";
		internal const string FullVersion = BaseVersion + ".1";
		internal const string ShortVersion = BaseVersion;
	}
}
