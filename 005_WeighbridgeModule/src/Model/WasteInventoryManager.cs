/*
 * Applies finished tickets to waste inventory stock incrementally. A file-time watermark kept in
 * SessionRepository marks the last applied ticket update. Tickets are fetched with that time as a
 * filter, and only Completed or Invoiced tickets with a timestamp strictly after the watermark are
 * applied. The watermark then moves to the newest applied timestamp. Each applied ticket adjusts
 * every inventory record for its waste type and sub-location whose unit type matches the ticket's
 * billing type. Out tickets subtract and all others add.
 */
using System;
using System.Collections.Generic;
using GenLib.Periphery.Scale;
using GenLib.Utils;
using WeighbridgeModule.Repository;

namespace WeighbridgeModule.Model
{
    /// <summary>
    /// Purpose of the class is to query the db immediately after updating a ticket for a particular waste type, or after a ticket is completed, and update the waste inventory.
    /// This saves us from having to maintain a lot of event driven code.
    /// </summary>
    class WasteInventoryManager
    {
        private static readonly string LogSource = "WasteInventoryManager";

        public void UpdateWasteInventory()
        {
            const string Key = "WasteInventoryLastUpdatedTime";
            // The watermark is stored as a Windows file time (long) and converted with
            // DateTime.FromFileTime and ToFileTime.
            var lastUpdatedTime = SessionRepository.GetGenericInfo<long>(Key);
            var tickets = TicketRepository.GetTickets(new TicketSearchFilter { LastUpdatedTime = DateTime.FromFileTime(lastUpdatedTime), OpenTicketsOnly = false });
            Logger.Info(LogSource, String.Format("Updating Waste Inventory, last updated: {0}. Tickets: {1}", lastUpdatedTime, tickets.Count));

            var newestUpdatedTime = lastUpdatedTime;
            foreach (var ticket in tickets)
            {
                // Skipped tickets do not move the watermark.
                if (ticket.Status != TicketStatus.Completed && ticket.Status != TicketStatus.Invoiced)
                {
                    Logger.Info(LogSource, string.Format("Ignoring ticket #{0} because its status is {1}.", ticket.TicketNumber, ticket.Status));
                    continue;
                }  

                // A ticket without a timestamp is never applied and never moves the watermark.
                if (ticket.UpdateTimeStamp.HasValue)
                {
                    // Strictly greater, so a ticket stamped exactly at the watermark is not
                    // applied again. For example, with watermark 100, a ticket at 100 is skipped
                    // and one at 150 is applied.
                    if (ticket.UpdateTimeStamp.Value.ToFileTime() > lastUpdatedTime)
                    {
                        UpdateWasteInventoryByTicket(ticket);

                        // The maximum is kept rather than the last value, so the order in which
                        // tickets arrive does not matter.
                        if(ticket.UpdateTimeStamp.Value.ToFileTime() > newestUpdatedTime)
                        {
                            newestUpdatedTime = ticket.UpdateTimeStamp.Value.ToFileTime();
                        }
                    }
                }
            }

            // Written even when nothing was applied, in which case the value is unchanged.
            SessionRepository.SetGenericInfo(Key, newestUpdatedTime);
        }

        private void UpdateWasteInventoryByTicket(Ticket ticket)
        {   
            Logger.Info(LogSource, string.Format("Updating Waste Inventory using ticket {0} (Waste: {1}, sub-location: {2})", ticket.TicketNumber, ticket.WasteType, ticket.SubLocationId));
            var inv = SessionRepository.GetWasteInventory(ticket.WasteType, ticket.SubLocationId);
            // With no matching inventory, the ticket contributes nothing.
            if (inv == null || inv.Count == 0)
            {
                Logger.Info(LogSource, string.Format("Didn't find Waste Inventory."));
                return;
            }
            Logger.Info(LogSource, string.Format("Found {0} Waste Inventory.", inv.Count));

            var updatedInvs = new System.Collections.Generic.List<WasteInventory>();
            foreach (var i in inv)
            {
                Logger.Info(LogSource, string.Format("Updating waste inventory: Site:{0}, Type:{1}, SubLoc={2}. Stock={3}, Uom={4}", i.SiteId, i.WasteTypeCode, i.SubLocationVendorId, i.Stock, i.Uom));
                var unitType = BillingInfo.GetBillingUnitType(i.Uom);
                // A record measured in a different kind of unit from the ticket's billing is
                // skipped, for example a volume record against a weight ticket.
                if (unitType != ticket.BillingUnitType)
                {
                    Logger.Warn(LogSource, string.Format("Site UOM type ({0}) doesn't match ticket's billing type ({1})", unitType, ticket.BillingUnitType));
                    continue;
                }

                // If the unit type is none of the three handled below, change stays 0 but the
                // record is still saved.
                decimal change = 0;
                if (unitType == TicketBillingType.Weight)
                {
                    var unit = UnitOfMessure.Kilogram;
                    // The unit initializer is overwritten by the out argument; a UOM that does not
                    // parse skips this record.
                    if (!WeightData.TryParseUnitOfMeasurement(i.Uom, out unit))
                    {
                        Logger.Warn(LogSource, string.Format("Site UOM ({0}) is invalid weight uom.", i.Uom));
                        continue;
                    }
                    // The net combined weight is converted into the record's unit. For example, a
                    // 2500 kg net weight against a tonne record gives 2.5.
                    change = (decimal) ticket.WeightNetCombined.ConvertTo(unit).Amount;
                }
                else if (unitType == TicketBillingType.Volume)
                {
                    // Volume and quantity are taken as they are, with no unit conversion.
                    change = ticket.VolumeAmount;
                }
                else if (unitType == TicketBillingType.Quantity)
                {
                    change = ticket.Quantity;
                }

                var oldStock = i.Stock;
                // For example, stock 10 with change 2.5 on an Out ticket becomes 7.5.
                if (ticket.ServiceFunction == TicketServiceFunction.Out)
                {
                    change = -1 * change;
                }

                i.Stock += change;
                updatedInvs.Add(i);
                Logger.Info(LogSource, string.Format("Updated waste inventory: Site:{0}, SubLoc:{1}, Type={2}. Old Stock={3}, New Stock={4}, Change={5}, UOM={6}", i.SiteId, i.SubLocationVendorId, i.WasteTypeCode, oldStock, i.Stock, change, i.Uom));
            }

            // Saves only the records that changed; the call is made even when every record was
            // skipped.
            SessionRepository.SaveWasteInventory(updatedInvs);
        }
    }
}
