using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	internal class BookmarkSite : OtfTable
	{
		private byte lastManager;

		private byte rootLock;

		private sbyte parentTimer;

		private sbyte parentUri;

		private byte optionsSet;

		private sbyte lineEnabled;

		private sbyte windowPosition;

		private byte uriInitialized;

		internal byte QuoteNetwork => lastManager;

		internal byte ExtractVector => rootLock;

		internal sbyte JoinForm => parentTimer;

		internal sbyte QuoteReference => parentUri;

		internal byte JoinActivity => optionsSet;

		internal sbyte PrintMethod => lineEnabled;

		internal sbyte ReplaceMenuItem => windowPosition;

		internal byte PrintPane => uriInitialized;

		internal BookmarkSite()
		{
			tag = 1128418371;
		}

		/// <summary>
		/// Reads exactly eight single-byte fields; the four signed ones are reinterpreted as sbyte.
		/// </summary>
		internal static BookmarkSite ListWindow(Stream lastVariable, uint valuesPosition)
		{
			long position = lastVariable.Position;
			var bookmarkSite = new BookmarkSite();
			if (valuesPosition > 0u)
			{
				bookmarkSite.IsValid = position + valuesPosition <= lastVariable.Length;
			}
			// Fields must be read in this order, since each read advances the stream by one byte.
			bookmarkSite.lastManager = EnableBuilder(lastVariable, ref bookmarkSite.isValid);
			bookmarkSite.rootLock = EnableBuilder(lastVariable, ref bookmarkSite.isValid);
			bookmarkSite.parentTimer = (sbyte)EnableBuilder(lastVariable, ref bookmarkSite.isValid);
			bookmarkSite.parentUri = (sbyte)EnableBuilder(lastVariable, ref bookmarkSite.isValid);
			bookmarkSite.optionsSet = EnableBuilder(lastVariable, ref bookmarkSite.isValid);
			bookmarkSite.lineEnabled = (sbyte)EnableBuilder(lastVariable, ref bookmarkSite.isValid);
			bookmarkSite.windowPosition = (sbyte)EnableBuilder(lastVariable, ref bookmarkSite.isValid);
			bookmarkSite.uriInitialized = EnableBuilder(lastVariable, ref bookmarkSite.isValid);
			return bookmarkSite;
		}
	}
}
