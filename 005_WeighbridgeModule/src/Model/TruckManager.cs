/*
 * Looks up trucks and trailers in the local SQLite database, and saves tare weights and new
 * trucks. Each save first awaits the remote service on the thread pool and then writes the local
 * copy. If the remote call throws, the exception propagates and the local write is skipped, so the
 * local copy only gets what the service accepted. Two site-wide defaults are stored as generic
 * info through SessionRepository under fixed keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GenLib.Utils;
using DalvariaApi;
using WeighbridgeModule.Repository;
using SQLite;

namespace WeighbridgeModule.Model
{
    internal class TruckManager
    {
        private static readonly string LogSource = "TruckManager";

        public TruckManager(Session session)
        {
            Session = session;
        }

        public Session Session { get; private set; }

        /// <summary>
        /// Each get reads from storage and each set writes through; getter and setter must keep
        /// using the same key string for the value to round-trip.
        /// </summary>
        public static decimal GrossMassLimitValidationThreshold
        {
            get
            {
                return SessionRepository.GetGenericInfo<decimal>("GrossMassLimitValiationThreshold");
            }
            set
            {
                SessionRepository.SetGenericInfo("GrossMassLimitValiationThreshold", value);
            }
        }
        
        public TruckTrailer FindTrailerInLocalDatabase(string trailerId)
        {
            return TruckRepository.GetTruckTrailer(trailerId);
        }

        /// <summary>
        /// Trailer in ticket (TrailerId) is the truck's registration No, while Trailer.TrailerId
        /// is the shipping container ID. This can be confusing.
        /// </summary>
        public async Task SaveTruckTrailerTareWeight(TruckTrailer trailer)
        {
            // The same remote-then-local order as SaveTruckTareWeight, applied to the trailer.
            await Task.Run(() => Session.Service.SaveTruckTrailerTareWeight(trailer));
            TruckRepository.SaveTruckTrailer(trailer);
        }

        /// <summary>
        /// Case-insensitive substring match on either truck number or plate number; a null or empty
        /// search string returns every truck. For example, "ab1" matches plate "AB123" and truck
        /// number "XAB10".
        /// </summary>
        public List<Truck> FindTrucksInLocalDatabase(string truckOrPlateNum)
        {
            var found = new List<Truck>();

            Logger.Info(LogSource, string.Format("Finding Trucks in local db by id: {0}", truckOrPlateNum));
            var localResults = Repository.SQLiteDb.Conn.Table<Truck>().AsQueryable();
            if (!String.IsNullOrEmpty(truckOrPlateNum))
            {
                // The search text is lower-cased once here, and each stored value is lower-cased
                // in the filter so the two compare on the same case.
                truckOrPlateNum = truckOrPlateNum.ToLower();
                localResults = localResults.Where(item => (item.TruckNumber != null && item.TruckNumber.ToLower().Contains(truckOrPlateNum)) || (item.PlateNumber != null && item.PlateNumber.ToLower().Contains(truckOrPlateNum)));
            }
            // The query runs when AddRange enumerates it.
            found.AddRange(localResults);

            Logger.Info(LogSource, string.Format("Found {0} trucks in local db.", found.Count));
            return found;
        }

        /// <summary>
        /// Exact match on truck number, ignoring case, after trimming the input; the first match or
        /// null is returned. Stored truck numbers are not trimmed, so " T1" will not match "T1".
        /// </summary>
        public Truck FindTruckInLocalDatabase(string truckNum)
        {
            if (string.IsNullOrWhiteSpace(truckNum))
            {
                return null;
            }

            var found = new List<Truck>();

            truckNum = truckNum.Trim();
            Logger.Info(LogSource, string.Format("Finding Truck in local db by EXACT id: {0}", truckNum));
            var localResults = Repository.SQLiteDb.Conn.Table<Truck>().AsQueryable();
            localResults = localResults.Where(item => string.Equals(item.TruckNumber, truckNum, StringComparison.InvariantCultureIgnoreCase));
            found.AddRange(localResults);

            Logger.Info(LogSource, string.Format("Found {0} trucks in local db.", found.Count));
            return found.FirstOrDefault();
        }

        /// <summary>
        /// Find the trucks with the given truck numbers, keyed by truck number, so that
        /// their plate numbers can be looked up.
        /// </summary>
        public Dictionary<string, Truck> FindTrucksPlateNumbers(List<string> truckNumbers)
        {
            var found = new Dictionary<string, Truck>();
            // Null or empty input returns an empty dictionary without querying.
            if (truckNumbers == null || truckNumbers.Count == 0)
                return found;

            Logger.Info(LogSource, string.Format("Finding Trucks by id: {0}", string.Join(",", truckNumbers)));
            // Uses exact List.Contains membership, so unlike the lookups above, the case must
            // match.
            var localResults = Repository.SQLiteDb.Conn.Table<Truck>().Where(item => truckNumbers.Contains(item.TruckNumber));
            foreach (var item in localResults)
            {
                // Assigning through the indexer instead of Add means a repeated truck number
                // overwrites the earlier entry rather than throwing.
                found[item.TruckNumber] = item;
            }
            
            Logger.Info(LogSource, string.Format("Found {0} trucks in local db.", found.Count));
            return found;
        }

        /// <summary>
        /// The local save runs only after the service update completes without throwing.
        /// </summary>
        public async Task SaveTruckTareWeight(Truck truck)
        {
            await Task.Run(() => Session.Service.UpdateTruckTareWeight(truck));
            TruckRepository.SaveTruck(truck);
        }

        /// <summary>
        /// Creates the truck on the cloud server first, then saves it to the local database.
        /// </summary>
        public async Task SaveNewTruck(Truck truck)
        {
            // If CreateNewTruck throws, the truck is not saved locally.
            await Task.Run(() => Session.Service.CreateNewTruck(truck));
            TruckRepository.SaveTruck(truck);
        }

        /// <summary>
        /// The default container type for a new truck. When user tries to create a ticket
        /// for a truck with no container type specified, this default container type will
        /// be used.
        /// </summary>
        public static string DefaultContainerTypeIdForNewTruck
        {
            get
            {
                return SessionRepository.GetGenericInfo<string>("DefaultContainerTypeIdForNewTruck");
            }
            set
            {
                SessionRepository.SetGenericInfo("DefaultContainerTypeIdForNewTruck", value);
            }
        }
    }
}
