/*
 * Non-critical task that downloads truck trailers and then trucks, each in pages through
 * PagedDownload, saving every page to the truck repository.
 */
using GenLib.Utils;
using WeighbridgeModule.Repository;

namespace WeighbridgeModule.Model.DownloadManager
{
    class TruckDatasetDownloader : DatasetDownloadTask
    {
        public Session Session { get; private set; }

        public TruckDatasetDownloader(Session session)
        {
            this.AutoReDownload = Program.Settings.TruckListAutoDownload;
            // The setting is in minutes; 5 becomes 300 seconds.
            this.AutoReDownloadIntervalSec = Program.Settings.TruckListAutoDownloadIntervalMin * 60;
            Session = session;

            DoWork += () =>
            {
                // Download in chunks
                PagedDownload<TruckTrailer>(Session.Service.GetTruckTrailers, TruckRepository.SaveTruckTrailers);
                // Runs only after every trailer page has finished.
                PagedDownload<Truck>(Session.Service.GetTrucks, TruckRepository.SaveTrucks);
            };
        }
    }
}
