using System;

// Enums of the reference data and of the local store.
namespace WeighbridgeModule.Model
{
    public enum SyncStatus
    {
        LocalModified = 0,
        ErrorOccured,
        Synced,
    }

    /// <summary>
    /// The server marks normal customers by a blank cut-off switch, stored as Active; Account is the same status.
    /// </summary>
    public enum CustomerStatus
    {
        Active = 0,
        Account = Active,
        CreditHold,
        Legal,
        NonCustomer,
        Terminated,
    }

    public enum CustomerPaymentMethod
    {
        MFT = 0,
        Adjustment,
        Amex,
        Cash,
        Cheque,
        CPA,
        CreditCard,
        DirectDebit,
        EFT,
        VISA,
    }

    /// <summary>
    /// Kinds of service codes; names equal the server's Service_Type texts. Unknown (0) is the default group.
    /// </summary>
    [Flags]
    public enum OperationGroup
    {
        Unknown = 0,
        Bulk = 1,
        Regular = 2,
    }

    public enum VendorClassification
    {
        Unknown = 0,
        TipSite,
        SubLocation,
        Hauler,
        Depot,
        FuelStation,
    }

    public enum DownloadStatus
    {
        Pending = 0,
        Downloading,
        Completed,
        Warning,
        ErrorOccured,
    }

    public enum ExtDriverStatus
    {
        Normal = 0,
        NoInduction,
        Suspended,
        Banned,
    }
}
