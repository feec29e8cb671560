/*
 * Reads and writes photo rows together with the SyncInfo row each one points to through
 * SyncInfoId. Every read passes photos through LoadSyncInfo, so returned photos carry a non-null
 * Sync and a SyncStatus copied from it. Save writes the SyncInfo before the photo, and deletion
 * only sets the Deleted flag.
 */
using System.Collections.Generic;
using System.Linq;
using WeighbridgeModule.Model;

namespace WeighbridgeModule.Repository
{
    class PhotoRepository
    {
        public static Photo GetById(int id)
        {
            var result = SQLiteDb.Conn.Find<Photo>(id);
            LoadSyncInfo(result);
            return result;
        }

        public static List<Photo> GetByTicketNumber(string ticketNum)
        {
            var result = SQLiteDb.Conn.Table<Photo>().Where(item => item.TicketNumber == ticketNum && !item.Deleted).ToList();
            foreach (var item in result)
            {
                LoadSyncInfo(item);
            }
            return result;
        }

        private static void LoadSyncInfo(Photo photo)
        {
            if (photo == null)
            {
                return;
            }
            var query = SQLiteDb.Conn.Table<SyncInfo>().Where(item => photo.SyncInfoId == item.Id);
            photo.Sync = query.FirstOrDefault();
            if (photo.Sync == null)
            {
                // A photo whose SyncInfo row is missing gets a fresh default SyncInfo, so callers
                // can read Sync without a null check.
                photo.Sync = new SyncInfo();
            }

            photo.SyncStatus = photo.Sync.Status;
        }

        public static void Save(Photo item)
        {
            // The SyncInfo is stored first so its Id can be copied into SyncInfoId before the
            // photo row is written; a photo with a null Sync cannot be saved here.
            SQLiteDb.Conn.InsertOrReplace(item.Sync);
            item.SyncInfoId = item.Sync.Id.Value;
            item.SyncStatus = item.Sync.Status;

            SQLiteDb.Conn.InsertOrReplace(item);
        }

        public static List<Photo> GetNewPhotos()
        {
            var list = SQLiteDb.Conn.Table<Photo>().Where(item => item.SyncStatus == SyncStatus.LocalModified && !item.Deleted);
            var result = new List<Photo>();
            foreach (var item in list)
            {
                LoadSyncInfo(item);
                // The stored SyncStatus column picks the candidates, then the loaded SyncInfo
                // drops any photo whose last error was critical or whose sync is in progress.
                if (!item.Sync.LastErrorIsCritical && !item.Sync.InProgress)
                {
                    result.Add(item);
                }
            }
            return result;
        }

        public static void DeletePhoto(Photo photo)
        {
            if (photo == null)
            {
                return;
            }
            photo.Deleted = true;

            if (photo.Id != null)
            {
                SQLiteDb.Conn.Update(photo);
            }
        }
    }
}
