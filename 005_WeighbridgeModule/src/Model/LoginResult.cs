/*
 * Carries the outcome of a login: either a session or an error message. Succ depends only on the
 * session being non-null, so the error constructor always yields a failure, and a later change to
 * ErrorMessage never alters success.
 */
#pragma warning disable CS0168
namespace WeighbridgeModule.Model
{
    class LoginResult
    {
        private string m_errorMessage;

        public LoginResult(Session session)
        {
            this.Session = session;
            this.m_errorMessage = null;
        }
        
        public LoginResult(string error)
        {
            this.Session = null;
            this.m_errorMessage = error;
        }
        
        public bool Succ { get => Session != null; }

        public string ErrorMessage
        {
            get
            {
                return this.m_errorMessage;
            }

            set
            {
                this.m_errorMessage = value;
            }
        }

        internal Session Session { get; private set; }
    }
}
