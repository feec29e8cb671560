/*
 * Tests logging in through TestSite.LoginAsync, which gives a result with Succ and ErrorMessage
 * and the new SessionViewModel. Online logins are checked for their progress messages, the site
 * and branch settings taken from the server, and the user saved with an encrypted password; that
 * saved user then allows an offline login when the server is unreachable. Refused logins save no
 * user, and StartRecovery builds a fresh session on the local store without starting its
 * downloads.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using WeighbridgeModule.Model;
using WeighbridgeModule.Model.DownloadManager;
using WeighbridgeModule.Repository;
using Xunit;

namespace WeighbridgeModule.Tests
{
    /// <summary>
    /// Logging in as the login screen does (LoginViewModel → SessionManager → DalvariaTicketService).
    /// </summary>
    public class LoginTests
    {
        [Fact]
        public async Task OnlineLoginReportsProgressFindsTheSiteAndSavesTheUser()
        {
            using (var site = new TestSite())
            {
                var progress = new List<string>();
                // SessionManager.Instance is shared, so the handler is removed right after login;
                // the list is locked in case the event is raised from another thread.
                System.EventHandler<ProgressChangedEventArgs> onProgress = (s, e) => { lock (progress) progress.Add(e.Message); };
                SessionManager.Instance.LoginProgressChanged += onProgress;
                var result = await site.LoginAsync();
                SessionManager.Instance.LoginProgressChanged -= onProgress;

                Assert.True(result.Result.Succ, result.Result.ErrorMessage);
                Assert.False(result.SessionViewModel.Session.Token.User.OfflineAuthenticatedOnly);
                // Exactly these three messages, in this order, and no others.
                Assert.Equal(new[] { "Getting Unique Sequence Number...", "Getting branches data...", "Getting invoice settings..." }, progress);

                // The site name and branch come from the server and are written to
                // Installation.xml in the app data folder.
                var install = Program.InstallationSettings;
                Assert.Equal("Northside Landfill", install.ScaleSiteName);
                Assert.Equal("10", install.SiteBranchId);
                Assert.Equal("NORTH - North branch", install.SiteBranchName);
                Assert.Contains("Northside Landfill", File.ReadAllText(Path.Combine(Program.AppDataPath, "Installation.xml")));
                Assert.Equal(0.10m, SessionRepository.GetInvoiceSetting().TaxRate);
                Assert.Equal(3, SessionRepository.GetBranches().Count);
                // The induction form address is built on the test server's own URL.
                Assert.Equal(site.ServerUrl + "induction/form.html?App=WB", ExtDriverManager.InductionFormUrl);

                User saved = SessionRepository.GetLoggedInUsers().Single();
                Assert.Equal(TestSite.User, saved.UserName);
                // The stored password field differs from the plain one, while Password gives the
                // plain value back.
                Assert.NotEqual(TestSite.Password, saved.PasswordEncrypted);
                Assert.Equal(TestSite.Password, saved.Password);
                Assert.Equal(SessionManager.GetAttachmentFileFolder(), result.SessionViewModel.Session.AttachmentFileFolder);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task AServerWithoutAnInductionPortalOrWithATermsCodeInTwoBranchesStillLogsInOnline(bool termsCodeInTwoBranches)
        {
            using (var site = new TestSite(folder => TestSite.EditJson(folder, "system.standard.json", j =>
            {
                // One case adds a second terms_code 30D entry under another org, the other removes
                // the InductionPortal entry; either way the login must stay online rather than
                // fall back to offline-only.
                if (termsCodeInTwoBranches)
                    ((JArray)j).Add(JToken.Parse("{ \"$id\": \"terms_code|30D|1\", \"code\": \"30D\", \"description\": \"30 days\", \"standard\": \"terms_code\", \"org\": \"1\" }"));
                else
                    j.Children().First(x => (string)x["code"] == "InductionPortal").Remove();
            })))
            {
                var result = await site.LoginAsync();
                Assert.True(result.Result.Succ, result.Result.ErrorMessage);
                Assert.False(result.SessionViewModel.Session.Token.User.OfflineAuthenticatedOnly);
            }
        }

        [Fact]
        public async Task TheDownloadsStartedByTheLoginCallTheServerInParallelWithoutBeingRefused()
        {
            // Pages of one row keep the downloads calling the server while the login screen saves the user.
            string log = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Logs", "log.txt");
            // The log may not be written yet when this test runs first.
            System.Func<int> refusals = () => File.Exists(log) ? File.ReadAllText(log).Split(new[] { "(401) Unauthorized" }, System.StringSplitOptions.None).Length : 1;
            // refusals counts the pieces of the log split on "(401) Unauthorized", one more than
            // its occurrences, or 1 when the log is absent, so the before and after values
            // compare.
            int refused = refusals();
            using (var site = new TestSite(folder => TestSite.EditJson(folder, "server.json", j => j["maxPageSize"] = 1)))
            {
                Session session = await site.LoginAndDownloadAsync();
                Assert.All(session.DownloadManager.Items, t => Assert.Equal(DownloadStatus.Completed, t.Status));
            }
            // No new 401 entry may appear in the log during the login and the paged downloads.
            Assert.Equal(refused, refusals());
        }

        [Fact]
        public async Task OfflineLoginUsesTheSavedUserWhenTheServerIsDown()
        {
            using (var site = new TestSite())
            {
                var online = await site.LoginAsync();
                Assert.True(online.Result.Succ);
                // The first, online login saved the user; with the server unreachable the next
                // login must check against that copy and use the cached invoice settings.
                site.LogOff(online.SessionViewModel);
                site.MakeServerUnreachable();

                var offline = await site.LoginAsync();
                Assert.True(offline.Result.Succ, offline.Result.ErrorMessage);
                Assert.True(offline.SessionViewModel.Session.Token.User.OfflineAuthenticatedOnly);
                Assert.Equal(0.10m, offline.SessionViewModel.Session.InvoiceSetting.TaxRate);

                // A wrong password is refused offline with its own message.
                var wrong = await site.LoginAsync(TestSite.User, "wrong");
                Assert.False(wrong.Result.Succ);
                Assert.Contains("Offline authentication failed", wrong.Result.ErrorMessage);
            }
        }

        [Theory]
        [InlineData("nobody", TestSite.Password, "DEMO")]
        [InlineData(TestSite.User, "wrong", "DEMO")]
        [InlineData(TestSite.User, TestSite.Password, "OTHER")]
        public async Task TheServerRefusesAnUnknownUserAWrongPasswordOrCompany(string user, string password, string company)
        {
            using (var site = new TestSite())
            {
                // The company sent with the login is taken from InstallationSettings.
                Program.InstallationSettings.Company = company;
                var result = await site.LoginAsync(user, password);
                Assert.False(result.Result.Succ);
                Assert.StartsWith("Unauthorized.", result.Result.ErrorMessage);
                // A refused login leaves no saved user.
                Assert.Empty(SessionRepository.GetLoggedInUsers());
            }
        }

        [Fact]
        public async Task RecoveryGivesAnUnstartedSessionOnTheLocalStore()
        {
            using (var site = new TestSite())
            {
                var login = await site.LoginAsync();
                site.LogOff(login.SessionViewModel);
                site.MakeServerUnreachable();

                // StartRecovery takes the user of the logged-off session and, with the server
                // down, gives a new session whose invoice settings and attachment folder come from
                // local data and whose downloads all stay Pending.
                Session recovery = SessionManager.Instance.StartRecovery(login.SessionViewModel.Session.Token.User);
                Assert.NotSame(login.SessionViewModel.Session, recovery);
                Assert.Equal(0.10m, recovery.InvoiceSetting.TaxRate);
                Assert.Equal(SessionManager.GetAttachmentFileFolder(), recovery.AttachmentFileFolder);
                Assert.All(recovery.DownloadManager.Items, t => Assert.Equal(DownloadStatus.Pending, t.Status));
            }
        }
    }
}
