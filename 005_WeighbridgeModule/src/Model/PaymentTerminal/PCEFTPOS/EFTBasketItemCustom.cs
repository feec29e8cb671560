/*
 * Extends the EFT client's basket item with one string serialized under the data-contract name
 * customValue, preset to fixed text.
 */
using System.Runtime.Serialization;
using PCEFTPOS.EFTClient.IPInterface;

namespace WeighbridgeModule.Model.PaymentTerminal.PCEFTPOS
{
    [DataContract]
    public class EFTBasketItemCustom : EFTBasketItem
    {
        [DataMember(Name = "customValue")]
        public string CustomItemTest { get; set; } = "This is a test";
    }
}
