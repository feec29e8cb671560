namespace WeighbridgeModule.Model
{
    /// <summary>
    /// To ensure the uniqueness of ticket numbers in the case of multiple clients,
    /// every client will obtain a unique 9-digit number when started up, which is 
    /// persisted on the disk and will be concatenated with local sequence number
    /// to for a ticket number.
    /// </summary>
    public class TicketNumber
    {
        public int Id { get; set; }
        public int UniqueSeqNum { get; set; }
        public int LocalSeqNum { get; set; }

        /// <summary>
        /// Local sequence numbers stay within four digits, which matches the zero-padded four-digit
        /// format below.
        /// </summary>
        public const int MaxLocalSeqNum = 9999;

        public override string ToString()
        {
            // For example, a unique number of 123456789 with local sequence 42 gives
            // "1234567890042".
            return string.Format("{0}{1:0000}", this.UniqueSeqNum, this.LocalSeqNum);
        }
    }
}
