// The event-argument classes the delegates in Reference.cs name (the rest of that generated web-service proxy is
// not in the project, and nothing calls it).
namespace WeighbridgeModule.com.dalvaria.www2 {
    using System;
    using System.ComponentModel;

    public partial class AuthenticateCompletedEventArgs : AsyncCompletedEventArgs {
        /// <summary>
        /// Passes the error, the cancellation flag and the caller's state straight to
        /// AsyncCompletedEventArgs; the internal constructor lets only this assembly create one.
        /// </summary>
        internal AuthenticateCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }

    public partial class AuthenticateMDTCompletedEventArgs : AsyncCompletedEventArgs {
        /// <summary>
        /// Like the class above, it carries only what AsyncCompletedEventArgs holds, so a handler
        /// reads Error, Cancelled and UserState.
        /// </summary>
        internal AuthenticateMDTCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }

    public partial class GetMessagesForDriverCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetMessagesForDriverCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }

    public partial class GetTruckGPSTrailCompletedEventArgs : AsyncCompletedEventArgs {
        /// <summary>
        /// No result property is declared here, so a completed call's outcome is only success,
        /// error or cancellation.
        /// </summary>
        internal GetTruckGPSTrailCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }

    public partial class GetTrucksDataCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetTrucksDataCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }

    public partial class SendMessageToDriversCompletedEventArgs : AsyncCompletedEventArgs {
        /// <summary>
        /// Built the same way as the other five classes.
        /// </summary>
        internal SendMessageToDriversCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }
}
