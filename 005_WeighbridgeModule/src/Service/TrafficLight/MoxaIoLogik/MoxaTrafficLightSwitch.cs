/*
 * Switches a red/green traffic light by driving two relays on a device reached over HTTP at the
 * configured IP address, using the JSON resource /api/slot/0/io/relay. DataBlock, IoBlock and
 * RelayBlock mirror that JSON; a status read deserializes it and picks out the relays whose
 * indexes match the configured red and green channels. Setting a colour first reads the current
 * block, flips those two relays and PUTs the whole block back. Every read parses the channel
 * settings again, and failures from the device or the JSON come back as message strings rather
 * than exceptions.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text;
using System.Windows.Forms;

using GenLib.Utils;
using Newtonsoft.Json;

using WeighbridgeModule.Config.TrafficLight;
using WeighbridgeModule.Model.TrafficLight;

namespace WeighbridgeModule.Service.TrafficLight.MoxaIoLogik
{
	/// <summary>
	/// Root of the relay JSON; the same object read from the device is serialized for the PUT, so
	/// every field, counters included, is sent back as it was read.
	/// </summary>
	public class DataBlock
	{
		[JsonProperty(PropertyName = "slot")]
		public int Slot { get; set; }

		[JsonProperty(PropertyName = "io")]
		public IoBlock Io { get; set; }
	}

	public class IoBlock
	{
		[JsonProperty(PropertyName = "relay")]
		public System.Collections.Generic.List<RelayBlock> Relay { get; set; }
	}

	/// <summary>
	/// A RelayStatus above 0 is read as on; DoSetLightStatus writes only 1 or 0.
	/// </summary>
	public class RelayBlock
	{
		[JsonProperty(PropertyName = "relayIndex")]
		public int RelayIndex { get; set; }

		[JsonProperty(PropertyName = "relayMode")]
		public int RelayMode { get; set; }

		[JsonProperty(PropertyName = "relayStatus")]
		public int RelayStatus { get; set; }

		[JsonProperty(PropertyName = "relayTotalCount")]
		public long RelayTotalCount { get; set; }

		[JsonProperty(PropertyName = "relayCurrentCount")]
		public long RelayCurrentCount { get; set; }

		[JsonProperty(PropertyName = "relayCurrentCountReset")]
		public long RelayCurrentCountReset { get; set; }
	}

	internal class MoxaTrafficLightSwitch : ITrafficLightSwitch, IDisposable
	{
		public TrafficLightSettings Settings { get; private set; }

		private static readonly string LogSource = "MoxaTrafficLightSwitch";

		private class MoxaLightStatusResult : TrafficLightStatusResult
		{
			public DataBlock Data { get; set; }
		}

		/// <summary>
		/// Filled by EnsureInited before each read and used by both the read and the set path to
		/// find the two relays.
		/// </summary>
		private int m_redLightChennelIndex = 0;
		private int m_greenLightChennelIndex = 0;

		private HttpClient m_httpClient = new HttpClient();

		public MoxaTrafficLightSwitch(TrafficLightSettings settings)
		{
			Settings = settings;
		}

		/// <summary>
		/// Parses both channels, e.g. "3" gives 3 and "abc" gives -1 and a false result; it also
		/// creates a new HttpClient if Dispose has set it to null, so the switch can be used again
		/// after disposal.
		/// </summary>
		private bool EnsureInited()
		{
			Logger.Info(LogSource, "Initing Moxa traffic light switch...");
			m_redLightChennelIndex = GetChannelIndex(Settings.RedLightChannel);
			m_greenLightChennelIndex = GetChannelIndex(Settings.GreenLightChannel);
			if (m_redLightChennelIndex < 0 || m_greenLightChennelIndex < 0)
			{
				Logger.Error(LogSource, string.Format(
					"Invalid red/green light channel: {0}, {1}",
					m_redLightChennelIndex, m_greenLightChennelIndex));
				return false;
			}
			else
			{
				Logger.Info(LogSource, string.Format(
					"Red light channel: {0}; Green light channel: {1}",
					m_redLightChennelIndex, m_greenLightChennelIndex));
			}

			if (m_httpClient == null) m_httpClient = new HttpClient();

			Logger.Info(LogSource, "Moxa traffic light switch inited successfully.");
			return true;
		}

		private int GetChannelIndex(string channel)
		{
			// TryParse sets index to 0 on failure, so a bad channel is reset to -1 below.
			int index = -1;
			if (!int.TryParse(channel, out index))
			{
				Logger.Error(LogSource, string.Format(
					"Invalid channel: \"{0}\"", channel));
				index = -1;
			}
			return index;
		}

		public void Dispose()
		{
			if (m_httpClient != null)
			{
				m_httpClient.Dispose();
				m_httpClient = null;
			}
		}

		public async Task<TrafficLightStatusResult> GetCurrentStatusAsync()
		{
			return await DoGetCurrentStatus();
		}

		/// <summary>
		/// Returns a result whose ErrorMessage is null on success; any of the returned fields may
		/// be partly filled when an error is set.
		/// </summary>
		private async Task<MoxaLightStatusResult> DoGetCurrentStatus()
		{
			EnsureInited();

			Logger.Info(LogSource, string.Format("Getting light status..."));

			MoxaLightStatusResult result = new MoxaLightStatusResult { };
			string error = null;
			string text = null;
			try
			{
				string url = string.Format("http://{0}/api/slot/0/io/relay",
					Settings.MoxaIoLogikSettings.IpAddr);
				Logger.Info(LogSource, string.Format("Calling \"GET\" \"{0}\"...", url));
				var request = new HttpRequestMessage
				{
					RequestUri = new Uri(url),
					Method = HttpMethod.Get,
				};
				request.Headers.TryAddWithoutValidation("Accept", "vdn.dac.v1");
				request.Headers.TryAddWithoutValidation("Content-Type", "application/json");

				var response = await m_httpClient.SendAsync(request);

				text = await response.Content.ReadAsStringAsync();
				Logger.Debug(LogSource, "Device returned:\n{0}\n", text);

				// 解析返回结果。
				result.Data = JsonConvert.DeserializeObject<DataBlock>(text);

				// Any missing level of the JSON leaves LightStatus at its default and stores the
				// raw text in the error.
				if (result.Data != null && result.Data.Io != null && result.Data.Io.Relay != null)
				{
					var redRelay = result.Data.Io.Relay.Find(e => e.RelayIndex == m_redLightChennelIndex);
					var greenRelay = result.Data.Io.Relay.Find(e => e.RelayIndex == m_greenLightChennelIndex);
					// Red is tested before green, so if both relays are on the status is Red, and
					// with both off it is Unknown.
					if (redRelay == null)
					{
						error = string.Format("Couldn't find data for red light channel ({0}).", m_redLightChennelIndex);
					}
					else if (greenRelay == null)
					{
						error = string.Format("Couldn't find data for green light channel ({0}).", m_greenLightChennelIndex);
					}
					// Term: Red light ON, Green light OFF.
					else if (redRelay.RelayStatus > 0)
					{
						result.LightStatus = TrafficLightStatus.Red;
					}
					// Term: Red light OFF, Green light ON.
					else if (greenRelay.RelayStatus > 0)
					{
						result.LightStatus = TrafficLightStatus.Green;
					}
					else
					{
						result.LightStatus = TrafficLightStatus.Unknown;
					}
				}
				else
				{
					error = string.Format("Unexpected response:\n{0}\n", text);
				}
			}
			catch (Exception ex1)
			{
				// The innermost exception usually carries the root cause, so its message is what
				// the caller sees.
				error = GetMostInnerException(ex1).Message;
				Logger.Error(LogSource, string.Format("Failed to get light status: {0}", error));
			}

			result.ErrorMessage = error;
			return result;
		}

		private Exception GetMostInnerException(Exception ex)
		{
			if (ex.InnerException != null) return GetMostInnerException(ex.InnerException);
			else return ex;
		}

		/// <summary>
		/// Returns null both when the JSON is malformed and when it deserializes to null, e.g. for
		/// empty text; the caller reports both cases as "Empty response."
		/// </summary>
		private ResponseResult ParseResponseResult(string json)
		{
			string deserializeError = null;
			try
			{
				return JsonConvert.DeserializeObject<ResponseResult>(json);
			}
			catch (Exception ex)
			{
				deserializeError = ex.Message;
				Logger.Debug(LogSource, string.Format(
					"Unable to parse JSON to an ResponseResult object: {0}", deserializeError));
			}
			return null;
		}

		public async Task<string> TurnGreenAsync()
		{
			return await DoSetLightStatus(TrafficLightStatus.Green);
		}

		public async Task<string> TurnRedAsync()
		{
			return await DoSetLightStatus(TrafficLightStatus.Red);
		}

		/// <summary>
		/// Returns null on success, otherwise an error message. A successful read has always found
		/// both relays, so the two Find calls below return non-null values whenever ErrorMessage is
		/// empty.
		/// </summary>
		private async Task<string> DoSetLightStatus(TrafficLightStatus status)
		{
			Logger.Info(LogSource, string.Format("Setting light status to: {0}...", status));

			// 1. 获取最新状态。
			MoxaLightStatusResult result = await DoGetCurrentStatus();

			// 2. 判断结果的正确性。
			if (!string.IsNullOrEmpty(result.ErrorMessage))
			{
				// 结果有错误，直接返回
				return result.ErrorMessage;
			}

			// 3. 更改 red/green 灯的状态，并应用状态。
			var redRelay = result.Data.Io.Relay.Find(e => e.RelayIndex == m_redLightChennelIndex);
			var greenRelay = result.Data.Io.Relay.Find(e => e.RelayIndex == m_greenLightChennelIndex);
			// Both relays are always written, so the light never ends with both on after a
			// successful PUT; other relays in the block keep the values just read.
			if (status == TrafficLightStatus.Red)
			{
				// Term: Red light ON, Green light OFF.
				redRelay.RelayStatus = 1;
				greenRelay.RelayStatus = 0;
			}
			else
			{
				// Term: Red light OFF, Green light ON.
				redRelay.RelayStatus = 0;
				greenRelay.RelayStatus = 1;
			}
			string url = string.Format("http://{0}/api/slot/0/io/relay",
				Settings.MoxaIoLogikSettings.IpAddr);
			Logger.Info(LogSource, string.Format("Calling \"PUT\" \"{0}\"...", url));
			var jsonSettings = new JsonSerializerSettings();
			jsonSettings.Formatting = Formatting.Indented; // 调试用
			// Serializing the runtime type of Data keeps the JsonProperty names; indentation only
			// changes the whitespace of the request body.
			string content = JsonConvert.SerializeObject(result.Data, result.Data.GetType(), jsonSettings);
			Logger.Debug(LogSource, string.Format("PUT content:\n\"{0}\"\n", content));
			string error = null;

			try
			{
				var request = new HttpRequestMessage
				{
					RequestUri = new Uri(url),
					Method = HttpMethod.Put,
					Content = new StringContent(content, Encoding.UTF8, "application/json")
				};
				request.Headers.TryAddWithoutValidation("Accept", "vdn.dac.v1");
				var response = await m_httpClient.SendAsync(request);
				string text = await response.Content.ReadAsStringAsync();
				Logger.Debug(LogSource, string.Format("Device returned:\n{0}\n", text));

				// 解析返回结果。
				ResponseResult putResult = ParseResponseResult(text);
				// A reply without an Error object, or with code 0, counts as success.
				if (putResult != null)
				{
					if (putResult.Error != null && putResult.Error.Code != 0)
					{
						error = string.Format("Device returned an error: {0} (code: {1}).",
							putResult.Error.Message, putResult.Error.Code);
					}
					else
					{
						Logger.Info(LogSource, string.Format("Set light status done successfully."));
					}
				}
				else
				{
					error = "Empty response.";
					Logger.Error(LogSource, error);
				}

			}
			catch (Exception ex1)
			{
				error = GetMostInnerException(ex1).Message;
				Logger.Debug(LogSource, string.Format("Failed to set light status: {0}", error));
			}
			return error;
		}
	}

	/// <summary>
	/// Shape of the PUT reply; without JsonProperty attributes, Newtonsoft matches lower-case keys
	/// such as "error" and "code" case-insensitively when deserializing.
	/// </summary>
	public class ResponseResult
	{
		public ErrorMessage Error { get; set; }
	}

	public class ErrorMessage
	{
		public string Message { get; set; }
		public int Code { get; set; }
	}
}
