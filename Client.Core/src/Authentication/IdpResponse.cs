/*
 * Holds values read from the provider's redirect URL query, plus whether parsing succeeded.
 */
namespace Client.Core.Authentication
{
    public class IdpResponse
    {
        public bool Success { get; set; }
        public string Code { get; set; }
        public int Expires_in { get; set; }
        public bool InitialLogin { get ; set; }
    }
}
