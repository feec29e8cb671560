namespace WeighbridgeModule.Model
{
    /// <summary>
    /// Who a session belongs to. The server keeps no session, so the token text is empty.
    /// </summary>
    public class SessionToken
    {
        public SessionToken(string token, User user)
        {
            Token = token;
            User = user;
        }

        public string Token { get; private set; }

        public User User { get; private set; }
    }
}
