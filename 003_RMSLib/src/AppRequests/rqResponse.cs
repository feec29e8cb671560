/*
 * Queues a "response" request with the given queue id, response name and code, stamped with the
 * current UTC time as General.ToProgressDateTime formats it.
 */
using System;
using System.Collections;
using GenLib.Utils;
using static GenLib.Config;
using GenLib.Threads;
using RMSLib.AppData;

namespace RMSLib.AppRequests
{
	// rqResponse
	//
	public class rqResponse
	{
		public static void Add(string psQueueId, string psResponseName, string psResponseCode)
		{
			Hashtable ht=new Hashtable();
			ht["Id"]=psQueueId;
			ht["Nm"]=psResponseName;
			ht["Cd"]=psResponseCode;
            ht["Time"] = General.ToProgressDateTime(DateTime.UtcNow);
            GenLib.Threads.tQueue.AddRequest("response", ht);
		}
	}
}
