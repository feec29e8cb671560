/*
 * The regular/residential job screen's controller: ServiceStop marks the current job serviced
 * (residential jobs count their serviced bins, regular jobs are completed) and refreshes the lists.
 */
namespace RMSLib.AppUI
{
    public class uiRJobDetail
    {
        public static void ServiceStop()
        {
            AppData.dStopsRow stop = AppVars.CurrentStop;
            if (stop == null)
                return;
            if (AppConfig.Residential)
                stop.ResStopServiced();
            else
                stop.RStopServiced();
            uiMain.RefreshAllData();
        }
    }
}
