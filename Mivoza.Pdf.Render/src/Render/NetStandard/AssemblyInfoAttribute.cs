/*
 * An attribute that takes one string argument and keeps nothing from it.
 */
using System;

namespace Mivoza.Pdf.Render.NetStandard
{

	class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(String str)
		{
		}
	}
}
