using System.Text.Json.Serialization;

namespace Evleria.Galrolix.TextureGenerator.Services.WebviewCallbacks.Models
{
    public class MessageModel
    {
        [JsonPropertyName("message")]
        public string Message { get; set; }
        [JsonPropertyName("msgType")]
        public string MsgType { get; set; }
        [JsonPropertyName("isError")]
        public bool IsError { get; set; }
    }
}
