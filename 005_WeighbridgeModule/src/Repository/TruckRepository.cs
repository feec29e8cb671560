/*
 * Saves and looks up trucks, truck-trailers and vehicle classes in the local SQLite database.
 * Lists are written in one thread-safe transaction with insert-or-replace, so a repeated id
 * overwrites the stored row. Lookups compare upper-cased text so that case is ignored.
 */
using GenLib.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using WeighbridgeModule.Model;

namespace WeighbridgeModule.Repository
{
    internal class TruckRepository
    {
        static readonly string LogSource = "TruckRepository";

        /// <summary>
        /// A single item is written outside any transaction.
        /// </summary>
        public static void SaveTruckTrailer(TruckTrailer item)
        {
            if (item == null) return;
            SQLiteDb.Conn.InsertOrReplace(item);
        }

        public static void SaveTruckTrailers(List<TruckTrailer> items)
        {
            if (items == null || items.Count == 0) return;
            SQLiteDb.RunInTransactionThreadSafe(() => {
                foreach (var item in items)
                    SQLiteDb.Conn.InsertOrReplace(item);
            }, nameof(SaveTruckTrailers));

            Logger.Info(LogSource, string.Format("{0} TruckTrailers are saved to local db.", items.Count));
        }

        /// <summary>
        /// Matches the whole id while ignoring case, so "abc12" finds a row stored as "ABC12". A
        /// null or empty id returns null.
        /// </summary>
        public static TruckTrailer GetTruckTrailer(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            id = id.ToUpper();
            return SQLiteDb.Conn.Table<TruckTrailer>().Where(item => item.Id.ToUpper().Equals(id)).FirstOrDefault();
        }

        public static void SaveTruck(Truck item)
        {
            if (item == null) return;
            SQLiteDb.Conn.InsertOrReplace(item);
        }

        public static void SaveTrucks(List<Truck> items)
        {
            if (items == null || items.Count == 0) return;
            SQLiteDb.RunInTransactionThreadSafe(() => {
                foreach (var item in items)
                    SQLiteDb.Conn.InsertOrReplace(item);
            }, nameof(SaveTrucks));

            Logger.Info(LogSource, string.Format("{0} trucks are saved to local db.", items.Count));
        }

        /// <summary>
        /// An exact match on TruckNumber that ignores case, returning the first row found.
        /// </summary>
        public static Truck GetTruck(string truckNum)
        {
            if (string.IsNullOrEmpty(truckNum)) return null;
            truckNum = truckNum.ToUpper();
            return SQLiteDb.Conn.Table<Truck>().Where(item => item.TruckNumber.ToUpper().Equals(truckNum)).FirstOrDefault();
        }

        /// <summary>
        /// Returns every truck whose truck number or plate number contains the text, ignoring case,
        /// so "12" matches both "AB12" and "12XY".
        /// </summary>
        public static List<Truck> GetTrucks(string truckOrPlateNum)
        {
            if (string.IsNullOrEmpty(truckOrPlateNum)) return new List<Truck>();
            truckOrPlateNum = truckOrPlateNum.ToUpper();
            return SQLiteDb.Conn.Table<Truck>().Where(item => item.TruckNumber.ToUpper().Contains(truckOrPlateNum)
                || item.PlateNumber.ToUpper().Contains(truckOrPlateNum)).ToList();
        }

        /// <summary>
        /// Replaces the whole table: all stored classes are deleted first, and then the given list
        /// is inserted in a transaction.
        /// </summary>
        public static void SaveVehicleClass(List<VehicleClass> items)
        {
            SQLiteDb.Conn.DeleteAll<VehicleClass>();
            SQLiteDb.RunInTransactionThreadSafe(() => SQLiteDb.Conn.InsertAll(items, false));
        }
        public static List<VehicleClass> GetVehicleClass()
        {
            return SQLiteDb.Conn.Table<VehicleClass>().ToList();
        }
    }
}
