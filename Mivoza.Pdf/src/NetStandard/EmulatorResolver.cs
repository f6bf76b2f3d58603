/*
 * Holds three string values and an encoder reference as plain settable properties. The constructor
 * fills the two strings and the string array. The encoder field stays null until the
 * ProcessControl setter assigns it.
 */
using System;

namespace Mivoza.Pdf.NetStandard
{
	internal class EmulatorResolver
	{
		private string lastNames;

		private string childUrl;

		private string[] queryToken;

		private QrCodeEncoder lineSet;

		internal string EditClient
		{
			get
			{
				return lastNames;
			}
			set
			{
				lastNames = value;
			}
		}

		internal string RegisterFunction
		{
			get
			{
				return childUrl;
			}
			set
			{
				childUrl = value;
			}
		}

		internal string[] RegisterBookmark
		{
			get
			{
				return queryToken;
			}
			set
			{
				queryToken = value;
			}
		}

		internal QrCodeEncoder ProcessControl
		{
			get
			{
				return lineSet;
			}
			set
			{
				lineSet = value;
			}
		}

		/// <summary>
		/// The array is stored by reference, so later changes the caller makes to it show through
		/// RegisterBookmark.
		/// </summary>
		internal EmulatorResolver(String lastNames, String childUrl, String[] queryToken)
		{
			this.lastNames = lastNames;
			this.childUrl = childUrl;
			this.queryToken = queryToken;
		}
	}
}
