/*
 * Internal Newtonsoft.Json model for a reply that carries action, request_id and status as
 * strings, with its data object bound to ResponseData and null when absent.
 */
using Newtonsoft.Json;

namespace Device.T2600Hz.Client.WsDTO
{
	internal class WsResponse
	{
		[JsonProperty("action")]
		public string Action
		{
			 get;
			 set;
		}
		[JsonProperty("request_id")]
		public string RequestId
		{
			 get;
			 set;
		}
		[JsonProperty("status")]
		public string Status
		{
			 get;
			 set;
		}
		[JsonProperty("data")]
		public ResponseData Data
		{
			 get;
			 set;
		}
	}
}
