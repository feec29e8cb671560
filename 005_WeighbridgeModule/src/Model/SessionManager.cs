using System;
using System.IO;
using System.Threading.Tasks;
using GenLib.Utils;
using WeighbridgeModule.Model.DownloadManager;
using WeighbridgeModule.Service;

namespace WeighbridgeModule.Model
{
    /// <summary>
    /// Logs users in through the ticket service and starts their session.
    /// </summary>
    class SessionManager
    {
        private static readonly string LogSource = "SessionManager";

        public static SessionManager Instance { get; } = new SessionManager();

        private SessionManager()
        {
        }

        /// <summary>
        /// Progress texts of a login, raised on the UI thread.
        /// </summary>
        public event EventHandler<ProgressChangedEventArgs> LoginProgressChanged;

        public static string GetAttachmentFileFolder()
        {
            return Path.Combine(Program.AppDataPath, "Attachments");
        }

        /// <summary>
        /// Logs in on a worker thread (online, or offline from the users saved by earlier logins) and starts the
        /// session: ticket uploads and dataset downloads.
        /// </summary>
        public async Task<LoginResult> LoginAsync(User user)
        {
            ITicketService service = ServiceFactory.GetTicketService();
            LoginResult result = await Task.Run(() => service.Login(user, ReportProgress));
            if (result.Succ)
            {
                Logger.Info(LogSource, string.Format("User \"{0}\" logged in{1}.", user.UserName, user.OfflineAuthenticatedOnly ? " (offline)" : string.Empty));
                result.Session.AttachmentFileFolder = GetAttachmentFileFolder();
                result.Session.Start();
            }
            else
            {
                Logger.Warn(LogSource, string.Format("Login of \"{0}\" failed: {1}", user.UserName, result.ErrorMessage));
            }
            return result;
        }

        /// <summary>
        /// A session over the local store only, not started, for recovering tickets.
        /// </summary>
        public Session StartRecovery(User user)
        {
            ITicketService service = ServiceFactory.GetTicketService();
            service.StartRecovery(user);
            service.CurrentSession.AttachmentFileFolder = GetAttachmentFileFolder();
            return service.CurrentSession;
        }

        private void ReportProgress(string message)
        {
            ThreadMarshaller.InvokeOnMainThread(LoginProgressChanged, this, new ProgressChangedEventArgs { Message = message, Percentage = -1 });
        }
    }
}
