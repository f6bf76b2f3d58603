/*
 * Passes the runtime empty package and converter arrays, so it registers no mappings; Lookup
 * returns the Type for a mapped Java name, or null when none is found.
 */
using System;

namespace Java.Interop {
	internal class __TypeRegistrations {
		public static void RegisterPackages ()
		{
			TypeManager.RegisterPackages(
				new string[] { },
				new Converter<string, Type>[] { }
			);
		}

		private static Type Lookup (string[] mappings, string javaType)
		{
			var type = TypeManager.LookupTypeMapping (mappings, javaType);
			if (type == null)
				return null;
			return Type.GetType (type);
		}
	}
}
