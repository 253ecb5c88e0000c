namespace Evmeria.HMPro.Core.Entity.UserDetails
{
    /// <summary>
    /// The token answer of the account server.
    /// </summary>
    public class LoginAccessToken
    {
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public int expires_in { get; set; }
    }
}
