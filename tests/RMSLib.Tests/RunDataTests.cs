/*
 * Checks values the terminal derives from run data and session state: fatigue breaks from the
 * login time, the newest status message, a building's distance, bearing and job order, a stop's
 * map mark, server error texts, and the exit and unlock code pair. Where stops are needed,
 * RunTests.LoadRun first loads the named run type, because FindStop reads the run shared through
 * AppVars.
 */
using System;
using System.Text.RegularExpressions;
using RMSLib.App;
using RMSLib.AppData;
using Xunit;

namespace RMSLib.Tests
{
    /// <summary>
    /// What the terminal works out from the run: fatigue alerts, buildings, map marks, server
    /// error texts and the exit code.
    /// </summary>
    public class RunDataTests
    {
        [Fact]
        public void FatigueAlertsFollowTheLoginTime()
        {
            RunTests.LoadRun(AppConfig.AppTypeEnum.Regular);
            var fatigue = new DriverFatigueManager();

            aSession.LoginTime = DateTime.Now.AddMinutes(-230);
            // With login 230 minutes ago, no break is due yet, and the next one is 15 minutes of
            // rest.
            fatigue.LoadAlertsFromAppData();
            fatigue.UpdateCurrentAndNextAlert();
            Assert.Null(fatigue.CurrentAlert);
            Assert.Equal(15, fatigue.NextAlert.RestTimeInMinutes);

            // 245 minutes in: the first break is due now, the second one next.
            aSession.LoginTime = DateTime.Now.AddMinutes(-245);
            fatigue.LoadAlertsFromAppData();
            fatigue.UpdateCurrentAndNextAlert();
            Assert.Equal("Take a 15 minute break", fatigue.CurrentAlert.Description);

            // 300 minutes in: the first break has passed, the second is the next one.
            aSession.LoginTime = DateTime.Now.AddMinutes(-300);
            fatigue.LoadAlertsFromAppData();
            fatigue.UpdateCurrentAndNextAlert();
            Assert.Equal("Take a 30 minute break", fatigue.NextAlert.Description);
            Assert.True(fatigue.NextAlert.TriggerTime > DateTime.Now);
            // 8h 0 min is 480 minutes after login, 180 minutes past the 300 set here, so the
            // trigger still lies ahead.
            Assert.Equal("After 8h 0 min, Rest time of 30 min.", fatigue.NextAlert.GetHumanText());
            // No alert is current any more, so a break taken now is not a valid one.
            Assert.Null(fatigue.CurrentAlert);
            fatigue.StartBreak();
            Assert.False(fatigue.LastBreak.IsValidBreak);
        }

        [Fact]
        public void TheLatestMessageOfOneTypeIsTheNewest()
        {
            var messages = new StatusMessageMgr();
            var older = new StatusMessage("a", "Older");
            // The sleep gives the two messages distinct creation times.
            System.Threading.Thread.Sleep(20);
            messages["b"] = new StatusMessage("b", "Newer");
            // The older message is stored last, so the result depends on the messages' times, not
            // on the order of assignment.
            messages["a"] = older;
            Assert.Equal("Newer", messages.GetLatestUpdated().Text);
        }

        [Fact]
        public void BuildingKnowsItsJobsAndWhereItLiesFromTheTruck()
        {
            RunTests.LoadRun(AppConfig.AppTypeEnum.Residential);
            var building = new Building { Latitude = -33.86, Longitude = 151.20, Address = "12 High St" };
            building.Jobs.Add(new JobStopItem(AppVars.dataStops.FindStop("10457")));
            building.Jobs.Add(new JobStopItem(AppVars.dataStops.FindStop("10458")));

            // The truck is about 1.4 km south-east, heading north.
            building.UpdateDistanceAndAngleTo(-33.87, 151.21, 0);
            // In metres, matching the 1.4 km noted above.
            Assert.InRange(building.Distance, 1440, 1450);
            Assert.InRange(building.Angle, 319, 321);

            Assert.Equal("10457", building.GetFirstUncompletedJob().Data.JobNumber);
            // Servicing 10457 makes 10458 the first uncompleted job.
            AppVars.dataStops.FindStop("10457").RStopServiced();
            Assert.Equal("10458", building.GetFirstUncompletedJob().Data.JobNumber);

            // 40 High St sorts after 12 High St, so within one street the number decides.
            Assert.True(Building.CompareAddress("12 High St", "40 Low Rd") < 0);
            Assert.True(Building.CompareAddress("40 High St", "12 High St") > 0);
        }

        [Fact]
        public void PlaceMarkFollowsItsStop()
        {
            RunTests.LoadRun(AppConfig.AppTypeEnum.Regular);
            var stop = AppVars.dataStops.FindStop("10459");
            var item = new JobStopItem(stop);
            var mark = item.PlaceMark;
            Assert.Equal("Corner Store", mark.Title);
            // Compared to six decimal places.
            Assert.Equal(-33.87, mark.Location.nLat, 6);
            Assert.Equal(151.21, mark.Location.nLong, 6);
            Assert.Equal("11", mark.IconText);
            var pending = mark.Icon;

            stop.RStopFailed();
            // Reassigning Data after the failure keeps the same mark object, gives it a new icon
            // and marks the item to be ignored.
            item.Data = AppVars.dataStops.FindStop("10459");
            Assert.Same(mark, item.PlaceMark);
            Assert.NotSame(pending, mark.Icon);
            Assert.True(item.Ignore);
        }

        [Fact]
        public void ServerErrorsReadAsTexts()
        {
            Assert.Equal("Tip site master record not found (CODE:016)", ServerErrorException.GetPredefinedMessage("016"));
            // An unknown code gets a generic text ending in a period, while the known code's text
            // has none.
            Assert.Equal("Unknown server error (CODE:777).", ServerErrorException.GetPredefinedMessage("777"));
            Assert.True(new ServerErrorException("6019").ShouldRetry);
            Assert.False(new ServerErrorException("100").ShouldRetry);
        }

        [Fact]
        public void ExitCodeComesWithItsUnlockCode()
        {
            // Repeated 50 times so the checks cover many returned pairs.
            for (int i = 0; i < 50; i++)
            {
                string exit = "", unlock = "";
                AppVars.GetExitCode(ref exit, ref unlock);
                // Two letters from A to Y, a hyphen, then three digits from 0 to 8.
                Assert.Matches(new Regex("^[A-Y]{2}-[0-8]{3}$"), exit);
                // For "AB-123": 65 − 65 + 66 + 49 × 50 + 51 = 2567, so the unlock code is 'T' (65
                // + 2567 % 26), then 'X' (65 + 855 % 26), then "25", giving "TX25". With this
                // format, sum lies between 2393 and 3281, so it always has the two leading digits
                // taken.
                int sum = 65 - exit[0] + exit[1] + exit[3] * exit[4] + exit[5];
                Assert.Equal(((char)(65 + sum % 26)).ToString() + (char)(65 + (sum / 3) % 26) + sum.ToString().Substring(0, 2), unlock);
            }
        }
    }
}
