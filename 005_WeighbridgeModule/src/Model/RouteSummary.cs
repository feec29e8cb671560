/*
 * SQLite-net row for a route summary, keyed by a string Id, linking route number, truck, optional
 * date, service code and operation group.
 */
using System;
using SQLite;

namespace WeighbridgeModule.Model
{
    [Serializable()]
    class RouteSummary
    {
        [PrimaryKey, Unique]
        public string Id { get; set; }
        public string RouteNumber { get; set; }
        public string TruckNumber { get; set; }
        public DateTime? RouteDate { get; set; }
        public string ServiceCode { get; set; }
        public OperationGroup OperationGroup { get; set; }
    }
}
