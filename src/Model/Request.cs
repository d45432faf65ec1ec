/*
 * Request shapes. In CheckMarkRequest, ClientId selects the API key and MarkRequest is sent as the
 * JSON request body to the CDN.
 */
using System.Text.Json.Serialization;

namespace PeltaFen.Model
{
    [Serializable]
    public class CheckMarkRequest
    {
        public string ClientId { get; set; }

        public MarkRequest MarkRequest { get; set; }
    }

    [Serializable]
    public class variableExpirations
    {
        /// <summary>
        /// The JSON keys are the digits "1" and "2", which cannot be C# property names, so
        /// attributes map them.
        /// </summary>
        [JsonPropertyName("1")]
        public string first { get; set; }

        [JsonPropertyName("2")]
        public string second { get; set; }
    }

    [Serializable]
    public class MarkRequest
    {
        public string[] codes { get; set; }
        public string fiscalDriveNumber { get; set; }
    }

    [Serializable]
    public class SimpleMarkRequest
    {
        public string code { get; set; }
        public string fiscalDriveNumber { get; set; }
    }
}
