/*
 * Copies one stream into another through a PcitureSite, then leaves the target stream rewound. A
 * ConfigLoader is built over the target, and ClearDialog pumps source data into it. EditClient
 * then finishes the PcitureSite and resets the target's position.
 */
using System.IO;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

#pragma warning disable 1591
namespace Mivoza.Pdf.NetStandard
{
	internal class DomainScope
	{
		internal int lastNames;
		internal int childUrl;
		internal int queryToken;
		internal int lineSet;
		internal int reasonDisposed;
	}
}
#pragma warning restore 1591

#pragma warning disable 1591
namespace Mivoza.Pdf.NetStandard
{
	internal class ConfigLoader
	{
		private Stream lastNames = null;

		private PcitureSite childUrl = null;

		private byte[] queryToken = new byte[16 * 1024];

		internal ConfigLoader(Stream lastNames)
		{
			this.lastNames = lastNames;
			childUrl = new PcitureSite(lastNames, SelectionOptions.lastNames, ImageLayout.fontCache);
		}

		internal void ClearDialog(Stream lastNames)
		{
			// Reads 16 KB at a time until Read returns 0, passing on only the bytes actually read
			// in each pass.
			for (int read = lastNames.Read(queryToken, 0, queryToken.Length); read > 0; read = lastNames.Read(queryToken, 0, queryToken.Length))
			{
				childUrl.SaveAction(queryToken, 0, read);
			}
		}

		internal void EditClient()
		{
			childUrl.ListPackage();
			childUrl.CloseStream();
			lastNames.Position = 0;
		}
	}
}
#pragma warning restore 1591
