/*
 * Plain holder for a username and password, with no validation or behavior.
 */
namespace Client.Core.ViewModels
{
    public class CurrentUser
    {

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
