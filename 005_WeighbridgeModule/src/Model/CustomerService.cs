/*
 * Stores a delivered quantity against a customer number as a SQLite row with a string key.
 */
using SQLite;
using System;

namespace WeighbridgeModule.Model
{
    [Serializable]
    class CustomerService
    {
        [PrimaryKey, Unique]
        public string Id { get; set; }
        public string CustomerNum { get; set; }
        public decimal QuantityDelivered { get; set; }
    }
}
