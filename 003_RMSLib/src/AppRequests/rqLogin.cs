/*
 * Validates driver login input, builds a table of login parameters and performs a synchronous
 * login exchange with the server, handling the replies in a fixed order. RProcess and BProcess
 * differ in their checks and fields, and both hand their table to Process. Process may call itself
 * after a queue upload, a queue move or a route choice, reusing the same table so route and shift
 * values carry into the retry. On success it stores the session, applies the server's timing
 * settings and wakes the queue and GPS threads; on failure it returns false with psError set.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using GenLib.Responses;
using GenLib.Threads;
using GenLib.ElvoRix;
using GenLib.Utils;
using RMSLib.App;
using RMSLib.AppData;
using RMSLib.AppResponses;
using static RMSLib.AppUI.uiMain;

namespace RMSLib.AppRequests
{
    public class rqLogin
    {
		/// <summary>
		/// Prefix put on errors for a network failure, a missing login reply and a discarded queue,
		/// so a caller can tell these apart by checking for it.
		/// </summary>
		public static readonly string ShouldAutoRetry = "#AUTO_RETRY# ";

        public static bool RProcess(string psDriverId, string psVehicleNo, string psOdometer, string psPinNumber, DateTime pdRunDate, int piRunDateInc, bool pbMaintPerformed, ref bool pbUpgraded, ref string psError)
        {
            #region Validation
            if (!General.IsInteger(psDriverId))
            {
                psError = "Please enter a valid driver id";
                return false;
            }

            if (psPinNumber == "")
            {
                psError = "Please enter your PIN";
                return false;
            }

            if (psVehicleNo == "")
            {
                psError = "Please enter your vehicle number";
                return false;
            }

            if (!General.IsInteger(psOdometer) || int.Parse(psOdometer) < 0)
            {
                psError = "Please enter a valid odometer reading";
                return false;
            }

            if (!pbMaintPerformed)
            {
                psError = "Please confirm you have performed your maintenance check";
                return false;
            }
            #endregion

            Hashtable ht = new Hashtable();

            ht["DrvId"] = psDriverId;
            // The vehicle number is trimmed here but is sent as entered by BProcess.
            ht["VehNo"] = psVehicleNo.Trim();
            ht["PIN"] = psPinNumber;
            // A given run date is sent as RD, but a date before 2013 instead sends an empty RD
            // with RDInc "0". With no run date, the increment is sent in RDInc.
            if (pdRunDate != DateTime.MinValue)
            {
				if(pdRunDate.Year < 2013)
				{
					ht["RD"] = string.Empty;
					ht["RDInc"] = "0";
				}
				else
				{
					ht["RD"] = General.ToProgressDate(pdRunDate);
				}
            }
            else
            {
                ht["RDInc"] = piRunDateInc.ToString();
            }
            ht["Odom"] = psOdometer;

            return Process(ht, ref pbUpgraded, ref psError);
        }

        /// <summary>
        /// Sends only driver, PIN, vehicle and odometer, with no run date fields.
        /// </summary>
        public static bool BProcess(string psDriverId, string psVehicleNo, string psOdometer, string psPinNumber, bool pbMaintPerformed, ref bool pbUpgraded, ref string psError)
        {
            #region Validation
            if (!General.IsInteger(psDriverId))
            {
                psError = "Please enter a valid driver id";
                return false;
            }

            if (psPinNumber == "")
            {
                psError = "Please enter your PIN";
                return false;
            }

            if (!General.IsInteger(psOdometer))
            {
                psError = "Please enter a valid odometer reading";
                return false;
            }

            if (!pbMaintPerformed)
            {
                psError = "Please confirm you have performed your maintenance check";
                return false;
            }
            #endregion

            Hashtable ht = new Hashtable();

            ht["DrvId"] = psDriverId;
            ht["PIN"] = psPinNumber;
            ht["VehNo"] = psVehicleNo;
            ht["Odom"] = psOdometer;

            return Process(ht, ref pbUpgraded, ref psError);
        }

        /// <summary>
        /// Parameter list required
        ///           DrvId, PIN, VehNo, RD [optional], RDInc [optional], Odom
        /// </summary>
        private static bool Process(Hashtable pht, ref bool pbUpgraded, ref string psError)
        {
            // The number of requests cleared before login is reported to the server as QSize.
            int clearedCount = tQueue.CleanUpBeforeLogin();

            pht["CRC"] = String.Empty;
            pht["QSize"] = clearedCount.ToString();
            pht["CV"] = GenLib.Config.Vars.ConfigVersion;
            pht["AV"] = GenLib.Environment.MainAssembly.GetName().Version.ToString();
            pht["AN"] = GenLib.Environment.MainAssembly.GetName().Name;
            pht["_Mdt"] = GenLib.Device.DeviceId;
            pht["_App"] = AppConfig.AppTypeCode;

            // A device that has logged in before resends its route and shift unless the table
            // already carries them, e.g. from a route choice.
            if (App.aSession.HasLoggedIn)
            {
                if (!pht.ContainsKey("RteNo") && App.aSession.RouteNumber != "")
                {
                    pht["RteNo"] = App.aSession.RouteNumber;
                }

                if (!pht.ContainsKey("ShfNo") && App.aSession.ShiftNumber != "")
                {
                    pht["ShfNo"] = App.aSession.ShiftNumber;
                }
            }

            AppData.dStaticList.ShowServTypeError = true; //when sent from login
            #region queue must be uploaded before login is allowed
            // With nothing keyed to the session waiting and no responses, the whole queue is
            // cleared; otherwise only acknowledged requests are removed, so the rest stay queued
            // for this login.
            if (tQueue.RequestCountWithSessionKey == 0 && tQueue.ResponseCount == 0)
            {
                tQueue.ClearQueue(true);
            }
            else
            {
                tQueue.RemoveRequestsGotAck();
            }
            
            #endregion

            dStaticList.Clear();
            dStaticList.Save();
            // SetQueue(false) comes before the synchronous request; SetQueue() is called again
            // only after a successful login.
            App.aSession.SetQueue(false);

            #region The actual login request
            // Replies are taken in a set order: clock, queue upload, queue move, upgrade, codes,
            // login, then route. Pending responses are processed before the login reply is
            // analysed.
            if (tQueue.SyncRequest("login", pht))
            {
                tQueue.DebugPrintResponseQueueTable(false);

                QResponse qr = tQueue.GetResponse("clock", true);   //clock always first
                if (qr != null)
                {
                    rsClock.Process(qr);
                }

                qr = tQueue.GetResponse("qupload", true);
                #region queue upload failed
                if (qr != null)
                {
                    bool Success = rsQUpload.Process(qr);
                    App.aResponses.Process();

                    #region Queue still not empties, try again
                    // If the upload succeeded and no session-keyed requests remain, login is
                    // simply retried. Otherwise the queue is discarded and the session cleared,
                    // and the caller gets a retryable error.
                    if (tQueue.RequestCountWithSessionKey == 0 & Success)
                    {
                        return Process(pht, ref pbUpgraded, ref psError);
                    }
                    #endregion

                    #region If the queue wont clear, then its safe to assume this is an old device version, so clear queue, and set back to logged off and display info message
                    try
                    {
                        Log.Add("Not able to upload the queue, discarding it...", "Login");
                        tQueue.ClearQueue(true);
                        App.aSession.Clear(false);
                        Log.Add("Queue discarded and session cleared.", "Login");
                    }
                    catch (Exception ex)
                    {
                        psError = String.Format("Unable to clear queue (detail: \"{0}\"), please check your connection is up.  If the problem persists call dispatch.", ex.Message);
                        return false; ;
                    }

                    psError = rqLogin.ShouldAutoRetry + "Queue upload failed and discarded.";
                    return false; ;
                    #endregion
                }
                #endregion

                qr = tQueue.GetResponse("qmove", true);
                #region queue order move
                if (qr != null)
                {
                    // A queue move reply is applied and then the whole login is retried.
                    rsQMove.Process(qr);
                    return Process(pht, ref pbUpgraded, ref psError);
                }
                #endregion

                qr = tQueue.GetResponse("upgrade", true);
                #region Device upgrade stuff
                if (qr != null)
                {
                    bool mayUpgradeLater = false;
                    pbUpgraded = rsUpgrade.Process(qr, ref psError, ref mayUpgradeLater);

    		        Log.Add(psError, "Updated Error");
    		        // When the upgrade happened and may finish later, the watchdog is disabled and
    		        // login stops here, with psError as set by the upgrade.
    		        if (mayUpgradeLater && pbUpgraded)
                    {
                        GenLib.VTC.VTCDevice.WatchDog.Disable();
                        return false;
                    }

                    CrashReporter.TrackEvent("Upgrade requested");
                    fMain.Refresh();
                }
                #endregion

                qr = tQueue.GetResponse("codes", true);
                if (qr != null)
                {
                    rsCodes.Process(qr);
                }

                // The login reply is fetched now but analysed only after the route reply and
                // pending responses have been processed.
                qr = tQueue.GetResponse("login", true);
                Cursor.Current = Cursors.Default;

                tQueue.DebugPrintResponseQueueTable(false);

                QResponse rteResponse = tQueue.GetResponse("route", true);
                if (rteResponse != null)
                {
                    rsRoute.Process(rteResponse);
                }

                App.aResponses.Process(); //process responses ack'ed by req code reply

                // The cursor is reset to the default while replies are read, then set back to the
                // wait cursor before analysis.
                Cursor.Current = Cursors.WaitCursor;
                #region Analyse login response
                if (qr != null)
                {
                    tQueue.ResponseProcessed(qr.QueueId);

                    XmlLib xl = qr.XmlData;
                    if (xl.GetXmlAttribute("ok") == "Y")
                    {
                        #region multiple route required
                        // A route reply with rows means several routes are available and the
                        // driver picks one. A choice such as "R12|2" sets RteNo "R12" and ShfNo
                        // "2" before login is retried; cancelling returns "__NONE".
                        if (rteResponse != null)
                        {
                            DataTable dt = rsRoute.GetRouteList(rteResponse);
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                CrashReporter.TrackEvent(String.Format("Multiple route ({0})", dt.Rows.Count));

                                var txt = new TextBox();
                                var txt2 = new TextBox();
                                if (piList.Prompt("SELECT ROUTE", txt, txt2, dt, "code", "desc", false, false))
                                {
                                    pht["RteNo"] = txt.Text.Split('|')[0];
                                    pht["ShfNo"] = txt.Text.Split('|')[1];
                                    return Process(pht, ref pbUpgraded, ref psError);
                                }
                                else
                                {
                                    psError = "__NONE";
                                    return false;
                                }
                            }
                        }
                        #endregion

                        App.aSession.StoreLoginDetail(pht, xl);
                        App.aSession.LoginTime = DateTime.Now;

                        // Defaults are 1 second for GPS, 1 minute for sync and 0 for logoff.
                        // GPSMin is converted to seconds and GPSSec replaces it, then anything
                        // under 10 is raised to 10. For example, GPSMin 1 gives 60, and GPSSec 5
                        // gives 10.
                        int iGpsSecs = 1, iSyncMins = 1, iLogoffMins = 0;

                        if (General.IsInteger(xl.GetXmlAttribute("GPSMin")))
                        {
                            //the above is for backwards-compatible only. the below should take precedance
                            iGpsSecs = int.Parse(xl.GetXmlAttribute("GPSMin")) * 60;
                        }
                        if (General.IsInteger(xl.GetXmlAttribute("GPSSec")))
                        {
                            iGpsSecs = int.Parse(xl.GetXmlAttribute("GPSSec"));
                        }
                        if (iGpsSecs < 10)
                            iGpsSecs = 10; //minimum interval of 10 secs (defaults or otherwise)

                        if (General.IsInteger(xl.GetXmlAttribute("TrsMin")))
                        {
                            iSyncMins = int.Parse(xl.GetXmlAttribute("TrsMin"));
                        }

                        if (General.IsInteger(xl.GetXmlAttribute("LOFMin")))
                        {
                            iLogoffMins = int.Parse(xl.GetXmlAttribute("LOFMin"));
                        }

                        // Sync and logoff values arrive in minutes and are stored in seconds, e.g.
                        // TrsMin 5 gives a QueueInterval of 300.
                        GenLib.Config.Vars.GPSInterval = iGpsSecs;
                        GenLib.Config.Vars.QueueInterval = (iSyncMins * 60);
                        GenLib.Config.Vars.LogOffInterval = (iLogoffMins * 60);

                        GenLib.Config.SaveConfig();

                        // The session is saved and the queue re-enabled before the threads are
                        // woken; HasActiveSession is set last, just before returning true.
                        App.aSession.SaveSession(true);
                        App.aSession.SetQueue();

                        System.Threading.Thread.Sleep(100); //otherwise threads might complain no HWND after logoff and before login
                        tThreads.QueueThread.FireNow = true;
                        tThreads.GPSThread.FireNow = true;

                        App.aSession.HasActiveSession = true;

                        CrashReporter.TrackEvent("Login succ");
                        return true;
                    }
                    else
                    {
                        // A refused login clears the session and maps the server's err code to a
                        // message.
                        App.aSession.Clear(true);
                        var code = xl.GetXmlAttribute("err");
                        psError = AppData.ServerErrorException.GetPredefinedMessage(code);

                        CrashReporter.TrackEvent(String.Format("Login failed: {0}", psError));
                        return false;
                    }
                }
                else
                {
                    // A sync that succeeded without a login reply is reported as a retryable
                    // failure.
                    psError = rqLogin.ShouldAutoRetry + "No response.";
                }
                #endregion

                CrashReporter.TrackEvent(String.Format("Login failed: {0}", psError));
                return false;
            }
            else  // network failed
            {
                // When the request itself fails, pending responses are still processed and the
                // session is cleared before a retryable network error is returned.
                App.aResponses.Process();

                App.aSession.Clear(false);
                psError = rqLogin.ShouldAutoRetry + "Unable to contact server #2000 (Network Problem)";

                return false;
            }
            #endregion Make Login Request
        }


    }
}
