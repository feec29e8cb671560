/*
 * Builds induction form links and finds external drivers for a session. The form's base URL is
 * kept in session generic info, and each link adds the URL-encoded installation site number plus
 * optional driver details. Find either asks the service and refreshes the local cache, or searches
 * the cache alone.
 */
using GenLib.Utils;
using HttpUtility = GenLib.Utils.HttpUtility;
using System;
using System.Collections.Generic;
using WeighbridgeModule.Model;
using WeighbridgeModule.Repository;

namespace WeighbridgeModule.Model
{
    class ExtDriverManager
    {
        static readonly string LogSource = "ExtDriverManager";
        public static string InductionFormUrl
        {
            get { return SessionRepository.GetGenericInfo<string>("DriverInductionFormUrl"); }
            set { SessionRepository.SetGenericInfo("DriverInductionFormUrl", value); }
        }

        public Session Session { get; private set; }

        public ExtDriverManager(Session session)
        {
            this.Session = session;
        }

        public string GetInductionUrlForDriver(int driverId)
        {
            string site = HttpUtility.UrlEncode(Program.InstallationSettings.SiteNumber);
            // Parameters are appended with "&" and no "?" is added, so the stored URL must already
            // carry a query part. A negative driverId leaves DriverID out.
            string url = string.Format("{0}&Site={1}", InductionFormUrl, site);
            if (driverId >= 0) url += string.Format("&DriverID={0}", driverId);
            return url;
        }

        /// <summary>
        /// Blank or whitespace arguments are left out, and the rest are URL-encoded.
        /// </summary>
        public string GetInductionUrlForNewDriver(string firstName, string lastName, string phone, string rego)
        {
            string site = HttpUtility.UrlEncode(Program.InstallationSettings.SiteNumber);
            string url = string.Format("{0}&Site={1}", InductionFormUrl, site);
            if (!string.IsNullOrWhiteSpace(firstName)) url += string.Format("&fName={0}", HttpUtility.UrlEncode(firstName));
            if (!string.IsNullOrWhiteSpace(lastName)) url += string.Format("&lName={0}", HttpUtility.UrlEncode(lastName));
            if (!string.IsNullOrWhiteSpace(phone)) url += string.Format("&phone={0}", HttpUtility.UrlEncode(phone));
            if (!string.IsNullOrWhiteSpace(rego)) url += string.Format("&rego={0}", HttpUtility.UrlEncode(rego));
            return url;
        }

        /// <summary>
        /// Server results are saved and given a LastSeenTime from local tickets before they are
        /// returned, and errors are logged and rethrown. The offline search uses only
        /// param.FirstName as its term.
        /// </summary>
        public List<ExtDriver> Find(ExtDriverSearchParams param, bool onServer = true)
        {
            if (onServer)
            {
                try
                {
                    var drivers = Session.Service.FindExtDrivers(param, true);

                    ExtDriverRepository.SaveExtDrivers(drivers);
                    ExtDriverRepository.UpdateDriverLastSeenTime(drivers);

                    return drivers;
                }
                catch (Exception ex)
                {
                    Logger.Warn(LogSource, string.Format("Error occured when FindExtDrivers: {0}", ex.Message));
                    throw;
                }
            }
            else
            {
                return ExtDriverRepository.FindDrivers(param);
            }
        }
    }
}
