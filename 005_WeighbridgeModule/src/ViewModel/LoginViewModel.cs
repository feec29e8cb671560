using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Net.NetworkInformation;
using GenLib.Utils;

using WeighbridgeModule.Model;
using WeighbridgeModule.Config;

namespace WeighbridgeModule.ViewModel
{
    /// <summary>
    /// Loads the last signed-in user from LastUser.xml so the login screen can be prefilled; a
    /// fresh User is used when none can be read.
    /// </summary>
    internal class LoginViewModel
    {
        string _lastUserFilename;

        public LoginViewModel()
        {
            _lastUserFilename = Path.Combine(Program.AppDataPath, "LastUser.xml");
            this.User = GetLastUser();
            if (this.User == null)
                this.User = new User();
        }

        public User User { get; private set; }

        /// <summary>
        /// Returns null on any read or parse failure, including a missing file on first run; the
        /// error is only logged.
        /// </summary>
        User GetLastUser()
        {
            User user = null;

            try
            {
                using (TextReader txtReader = new StreamReader(_lastUserFilename))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(User));
                    user = xmlSerializer.Deserialize(txtReader) as User;
                }
            }
            catch (Exception ex)
            {
                Log.Add(string.Format("Error while loading user: {0}", ex.Message), "LoginViewModel");
            }

            return user;
        }

        /// <summary>
        /// Only IOException is caught here; other serialization failures propagate to the caller.
        /// </summary>
        void SaveCurrentUser()
        {
            try
            {
                using (TextWriter txtWriter = new StreamWriter(_lastUserFilename))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(User));
                    // The password is kept in memory only and is not written to disk. A copy is
                    // written without it: the session's downloads read the user's password meanwhile.
                    User saved = (User)General.CopyFrom(this.User);
                    saved.Password = null;
                    xmlSerializer.Serialize(txtWriter, saved);
                }
            }
            catch (IOException ex)
            {
                Log.Add(string.Format("Error while saving user: {0}", ex.Message), "LoginViewModel");
            }
        }


        /// <summary>
        /// True when any of the four server identity fields differs from the remembered user;
        /// string.Compare is ordinal-insensitive to culture only by default and treats two nulls as
        /// equal.
        /// </summary>
        public bool ServerHasChanged(InstallationSettings server)
        {
            return
                string.Compare(User.ServerUrl, server.ServerUrl) != 0 ||
                string.Compare(User.Company, server.Company) != 0 ||
                User.SiteNumber != server.SiteNumber ||
                string.Compare(User.BranchTitles, server.BranchTitles) != 0;
        }

        public bool OfflineAuthenticateFirst { get; set; }

        /// <summary>
        /// Builds a new User from the current installation settings rather than reusing this.User,
        /// so a failed login leaves the remembered user untouched.
        /// </summary>
        public async Task<LoginAsyncResult> LoginAsync(string username, string password)
        {
            User user = new User();
            user.ServerIsDifferentFromLast = this.ServerHasChanged(Program.InstallationSettings);
            user.UserName = username;
            user.Password = password;
            user.Company = Program.InstallationSettings.Company;
            user.BranchTitles = Program.InstallationSettings.BranchTitles;
            user.ServerUrl = Program.InstallationSettings.ServerUrl;
            user.SiteNumber = Program.InstallationSettings.SiteNumber;
            user.OfflineAuthenticateFirst = this.OfflineAuthenticateFirst;

            LoginResult result = await SessionManager.Instance.LoginAsync(user);
            MainViewModel mainViewModel = null;

            // A non-null Session marks success; only then is the user remembered and a
            // MainViewModel created, otherwise SessionViewModel stays null.
            if (result.Session != null)
            {
                mainViewModel = new MainViewModel(result.Session);
                // If the login is successful, save the current user.
                this.User = user;
                SaveCurrentUser();
            }
            return new LoginAsyncResult(result, mainViewModel);
        }
        
    }

    /// <summary>
    /// Pairs the raw login result with the view model, which is null when login failed.
    /// </summary>
    class LoginAsyncResult
    {
        public readonly LoginResult Result;
        public readonly MainViewModel SessionViewModel;

        internal LoginAsyncResult(LoginResult result, MainViewModel mainViewModel)
        {
            this.Result = result;
            this.SessionViewModel = mainViewModel;            
        }
    }
}
