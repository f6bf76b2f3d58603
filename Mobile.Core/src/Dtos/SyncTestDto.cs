/*
 * Carries a nullable test string and a special-access flag as settable properties.
 */
using DrabeRia.Common.Contracts.Template;

namespace Mobile.Core.Dtos
{
    public class SyncTestDto
    {
        public string? Test { get; set; }
        public bool IsSpecialAccess { get; set; }
    }
}
