/*
 * Carries one GPS StatusType value to handlers. Unlike the other argument classes, it does not
 * derive from EventArgs.
 */
using OpenNETCF.IO.Serial.GPS;

namespace OpenNETCF.IO.Serial.GPS
{
	public class GpsStatusEventArgs 
	{
		public StatusType GpsStatus 
		{ 
			get { return gpsstatus; } 
		}

		private StatusType gpsstatus; 

		public GpsStatusEventArgs(StatusType gpsstatus)
		{
			this.gpsstatus = gpsstatus;  
		}
	}
}
