namespace RMSLib.com.dalvaria.www2 {
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2556.0")]
    public delegate void AuthenticateCompletedEventHandler(object sender, AuthenticateCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2556.0")]
    public delegate void AuthenticateMDTCompletedEventHandler(object sender, AuthenticateMDTCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2556.0")]
    public delegate void GetMessagesForDriverCompletedEventHandler(object sender, GetMessagesForDriverCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2556.0")]
    public delegate void GetTruckGPSTrailCompletedEventHandler(object sender, GetTruckGPSTrailCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2556.0")]
    public delegate void GetTrucksDataCompletedEventHandler(object sender, GetTrucksDataCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2556.0")]
    public delegate void SendMessageToDriversCompletedEventHandler(object sender, SendMessageToDriversCompletedEventArgs e);

}
