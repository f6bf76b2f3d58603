/*
 * Two serialization switches, camel casing and null skipping, both on by default.
 */
namespace Mobile.Core
{
	public class JsonOptions
	{
		public bool CamelCase { get; set; } = true;
		public bool IgnoreNulls { get; set; } = true;
	}
}
