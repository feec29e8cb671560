using System.Net.Http;
using System.Web;
using System.Windows.Forms;

using AzureFileStorageLib;

using GenLib.Utils;
using Newtonsoft.Json;

using DalvariaApi;

using WeighbridgeModule.Model;
using WeighbridgeModule.Config;
using WeighbridgeModule.Utils;

namespace WeighbridgeModule.Service
{
	/// <summary>
	/// DalvariaApi 服务类实例的工厂类
	/// </summary>
	static class ServiceFactory
	{
		/// <summary>
		/// Each call builds a new DalvariaTicketService, so callers never share one instance and
		/// the factory keeps no state.
		/// </summary>
		public static ITicketService GetTicketService()
		{
			return new DalvariaTicketService();
		}
	}
}
