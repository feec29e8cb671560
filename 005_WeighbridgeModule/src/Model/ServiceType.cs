/*
 * SQLite-net row mapping a string service type Id to a ticket service function and a description.
 */
using System;
using SQLite;

namespace WeighbridgeModule.Model
{
    [Serializable()]
    class ServiceType
    {
        [PrimaryKey, Unique]
        public string Id { get; set; }
        public TicketServiceFunction ServiceFunction { get; set; }
        public string Description { get; set; }
    }
}
