using System;

// Enums of the ticket model. SQLite keeps them as integers; the values sent to the server or kept in the
// billing_data JSON (TicketServiceFunction, TicketWeightSource, SplitWeightType, BillingInfoSource,
// BillingInfoJobType) must keep their numbers.
namespace WeighbridgeModule.Model
{
    public enum TicketStatus
    {
        New = 0,
        Open,
        Completed,
        Void,
        Invoiced,
        AcceptedBySpotter,
        RejectedBySpotter,
    }

    /// <summary>
    /// Direction of a ticket. Unknown (0) means none: the server record leaves serv_function out.
    /// </summary>
    public enum TicketServiceFunction
    {
        Unknown = 0,
        In = 1,
        Out = 2,
        Move = 3,
        Internal = 4,
        All = 5,
    }

    /// <summary>
    /// Where a weight came from; sent to the server as its number (gross_weight_2/tare_weight_2).
    /// </summary>
    public enum TicketWeightSource
    {
        ScaleIndicator = 1,
        ManualInput = 2,
        TruckTareWeight = 3,
    }

    /// <summary>
    /// How the weight of a truck and its trailers is taken; sent by name, TruckOnly when a name does not parse.
    /// </summary>
    public enum SplitWeightType
    {
        TruckOnly = 0,
        TrailerOnly = 1,
        Split = 2,
        Combined = 3,
    }

    public enum TicketBillingType
    {
        Weight = 0,
        Volume,
        Quantity,
    }

    public enum TicketReferenceType
    {
        BookingNumber = 0,
        RouteSumId,
        Customer,
    }

    /// <summary>
    /// Whose price a billing info is. Its number is part of BillingInfo.Id and of the billing_data JSON.
    /// </summary>
    public enum BillingInfoSource
    {
        Ticket = 0,
        Contract = 1,
        Customer = 2,
        CustomerClass = 3,
        ScaleSite = 4,
        Booking = 5,
        OverriddenPrice = 6,
    }

    public enum BillingInfoJobType
    {
        All = 0,
        Account = 1,
        Cod = 2,
    }

    public enum LogType
    {
        Info = 0,
        Succ,
        Error,
    }

    public enum OverweightType
    {
        Truck = 0,
        Trailer,
        Mixed,
    }
}
