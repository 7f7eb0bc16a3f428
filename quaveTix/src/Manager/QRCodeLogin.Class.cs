/*
 * Holds the fields of a login QR code, read by Newtonsoft.Json from the lowercase JSON keys ssl,
 * url, username, token and language.
 */
using Newtonsoft.Json;

namespace quaveTix.Manager {
	public class QRCodeLogin {
		[JsonProperty("ssl")]
		public int Ssl { get; set; }

		[JsonProperty("url")]
		public string Url { get; set; }

		[JsonProperty("username")]
		public string Username { get; set; }

		[JsonProperty("token")]
		public string Token { get; set; }

		[JsonProperty("language")]
		public string Language { get; set; }
	}
}
