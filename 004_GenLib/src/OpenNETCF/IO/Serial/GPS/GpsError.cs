/*
 * Event argument classes that hand GPS handlers either a communication state, or one received
 * sentence with its counter. Both take their values only through the constructor and expose them
 * read-only.
 */
using System;
using OpenNETCF.IO.Serial.GPS;

namespace OpenNETCF.IO.Serial.GPS
{
	public class GpsCommStateEventArgs : EventArgs 
	{
		private States state;

		public States State
		{ 
			get { return state; }
		}

		public GpsCommStateEventArgs(States state)
		{
			this.state = state;
		}
	}
}

namespace OpenNETCF.IO.Serial.GPS
{
	public class GpsSentenceEventArgs : EventArgs 
	{
		public string Sentence
		{ 
			get { return sentence; }
		}

	    public int Counter { get { return counter; } }

	    private string sentence = "";
	    private int counter;

	    public GpsSentenceEventArgs(string sentence, int counter)
		{
	        this.counter = counter;
			this.sentence = sentence;  
		}
	}
}
