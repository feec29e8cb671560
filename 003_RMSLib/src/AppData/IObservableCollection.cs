/*
 * Kinds of collection change, and the contract for collections that raise events on inserts,
 * updates, removals, clears and item property changes, with begin and end calls that bracket a
 * batch update.
 */
using System;

namespace RMSLib.AppData
{
    public enum CollectionUpdateType 
    { 
        Inserted, 
        Updated, 
        Removed,
        Clearing,       // The collection is now being cleared
        BatchUpdated,   // Batch update completed
    };

    public interface IObservableCollection
    {
        event EventHandler<CollectionUpdatedArgs> CollectionUpdated;

        event EventHandler<ItemPropertyUpdatedEventArgs> ItemPropertyUpdated;

        void RaiseItemPropertyUpdatedEvent(ItemPropertyUpdatedEventArgs args);

        void BeginBatchUpdate();
        void EndBatchUpdate();
    }
}
