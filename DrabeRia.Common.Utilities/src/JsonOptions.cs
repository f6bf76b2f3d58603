/*
 * Switches read by JsonExtensions.ToJson; each one defaults to true.
 */
namespace DrabeRia.Common.Utilities
{
    public class JsonOptions
    {
        public bool CamelCase { get; set; } = true;
        public bool IgnoreNulls { get; set; } = true;
        public bool IgnoreDefaults { get; set; } = true;
    }
}
