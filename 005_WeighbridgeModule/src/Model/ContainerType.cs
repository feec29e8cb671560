/*
 * Describes a container type as a SQLite row: its code, description, service codes, operation
 * group, tare weight with its unit, and volume in cubic metres. IsValid starts as true until a
 * stored or assigned value replaces it.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace WeighbridgeModule.Model
{
    [Serializable]
    public class ContainerType
    {
        [PrimaryKey, Unique]
        public string Id { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }
        
        public bool IsValid { get; set; } = true;

        public string ServiceCodes { get; set; }

        public OperationGroup OperationGroup { get; set; }
        
        public decimal TareWeight { get; set; }
        
        public string TareWeightUom { get; set; }
        
        public decimal VolumeM3 { get; set; }
    }
}
