/*
 * Declares an internal attribute whose constructor takes a string and ignores it.
 */
using System;

namespace Mivoza.Pdf.NetStandard
{
	internal class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
