/*
 * Reads files embedded in this assembly by matching the end of each manifest resource name,
 * ignoring case under the current culture, and returns them as streams or strings. The sketch page
 * is built by putting three script resources into a single script block of a minimal HTML page.
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;

namespace Client.Core.SharedResources
{
	public static class ResourceLoader
	{
		public static string GetEmbeddedResourceAsString(string fileName)
		{
			return GetEmbeddedResourceString(typeof(ResourceLoader).GetTypeInfo().Assembly, fileName);
		}

		public static string GetSketchHtml()
		{
			// The scripts are joined as fabric, sketch, then sketchcanvas, not in the order they
			// are read. A missing or ambiguous file throws from GetEmbeddedResourceStream.
			var fabric = GetEmbeddedResourceString(typeof(ResourceLoader).GetTypeInfo().Assembly, "fabric.1.0.0.all.js");
			var sketchcanvas = GetEmbeddedResourceString(typeof(ResourceLoader).GetTypeInfo().Assembly, "sketchcanvas.js");
			var sketch = GetEmbeddedResourceString(typeof(ResourceLoader).GetTypeInfo().Assembly, "sketch.js");

			var ret = "<!DOCTYPE html>" +
				"<html>" +
				"<head>" +
				"<title></title>" +
				"<script>" + fabric + sketch + sketchcanvas + "" +
				"</script>" +
				"</head>" +
				"<body style=\"margin:0px;padding:0px;\">" +
				"</body>" +
				"</html>";
			return ret;
		}

		public static string GetSignatureHtml()
		{
			return GetEmbeddedResourceString(typeof(ResourceLoader).GetTypeInfo().Assembly, "signature.html");
		}

		/// <summary>
		/// Uses the same suffix match as the stream lookup but also returns true for several
		/// matches, so true does not guarantee that GetEmbeddedResourceStream will succeed.
		/// </summary>
		public static bool HasResource(string fileName)
		{
			return typeof(ResourceLoader).GetTypeInfo().Assembly.GetManifestResourceNames().Where(x => x.EndsWith(fileName, StringComparison.CurrentCultureIgnoreCase)).ToArray().Any();
		}

		public static Stream GetEmbeddedResourceStream(Assembly assembly, string resourceFileName)
		{
			// Suffix matching lets callers pass a bare file name without the namespace prefix,
			// e.g. "signature.html" matches any resource name ending in it. Exactly one match is
			// required.
			var resourcePathMatches = assembly.GetManifestResourceNames().Where(x => x.EndsWith(resourceFileName, StringComparison.CurrentCultureIgnoreCase)).ToArray();

			if (!resourcePathMatches.Any())
			{
				throw new Exception("Resource ending with " + resourceFileName + " not found.");
			}
			else if (resourcePathMatches.Count() > 1)
			{
				throw new Exception($"Multiple resources ending with {resourceFileName} found: {Environment.NewLine}{string.Join(Environment.NewLine, resourcePathMatches)}");
			}
			else
			{
			   return assembly.GetManifestResourceStream(resourcePathMatches.Single());
			}
		}

		public static string GetEmbeddedResourceString(Assembly assembly, string resourceFileName)
		{
			// Disposing the reader also closes the resource stream it wraps.
			using (var stream = new StreamReader (GetEmbeddedResourceStream (assembly, resourceFileName))) {
				return stream.ReadToEnd ();
			}
		}
	}
}
