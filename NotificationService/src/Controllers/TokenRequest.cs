/*
 * Defines the shapes for a token exchange: a user name and password go in, an access token and
 * user name come out.
 */
namespace NotificationService.Controllers
{
    public class TokenRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
    public class TokenResponse
    {
        public string access_token { get; set; }
        public string username { get; set; }
    }
}
