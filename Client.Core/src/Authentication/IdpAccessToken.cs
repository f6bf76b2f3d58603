/*
 * Holds the claims that IdpTokenParser deserializes from a JWT payload, with property names
 * matching the claim keys.
 */
namespace Client.Core.Authentication
{
    public class IdpAccessToken
    {
        public string sub { get; set; }
        public string name { get; set; }
        public string draberia_client_id { get; set; }
        public bool useSSO { get; set; }
        public bool specialAccess { get; set; }
    }
}
