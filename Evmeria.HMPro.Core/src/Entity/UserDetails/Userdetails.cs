namespace Evmeria.HMPro.Core.Entity.UserDetails
{
    /// <summary>
    /// The user who signs in, and the account server's answer.
    /// </summary>
    public class Userdetails
    {
        public string username { get; set; }
        public string password { get; set; }
        public string email { get; set; }
        public string userStatus { get; set; }
        public string AccessToken { get; set; }
        public string refresh_token { get; set; }
        public int expires_in { get; set; }
    }
}
