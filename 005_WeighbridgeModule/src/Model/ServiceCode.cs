/*
 * SQLite-net row mapping a string service code Id to an operation group and description.
 */
using System;
using SQLite;

namespace WeighbridgeModule.Model
{
    [Serializable()]
    class ServiceCode
    {
        [PrimaryKey, Unique]
        public string Id { get; set; }
        public OperationGroup OperationGroup { get; set; }
        public string Description { get; set; }
    }
}
