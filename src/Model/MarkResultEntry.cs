/*
 * Describes one checked marking code inside MarkRequestResponse.codes. CheckMark fills it with
 * Newtonsoft, which maps JSON fields onto these properties by name.
 */
using System.Text.Json.Serialization;

namespace PeltaFen.Model
{
    [Serializable]
    public class MarkResultEntry
    {
        public string cis { get; set; }
        public bool found { get; set; }
        public bool valid { get; set; }
        public string printView { get; set; }
        public string gtin { get; set; }
        /// <summary>
        /// A code can belong to several groups, so the JSON value is an array.
        /// </summary>
        public int[] groupIds { get; set; }
        public bool verified { get; set; }
        public bool realizable { get; set; }
        public bool utilised { get; set; }
        public string expireDate { get; set; }
        /// <summary>
        /// Nested object whose "1" and "2" keys are mapped in Request.cs.
        /// </summary>
        public variableExpirations variableExpirations { get; set; }
        public string productionDate { get; set; }
        public decimal productWeight { get; set; }
        public string prVetDocument { get; set; }
        public bool isOwner { get; set; }
        public bool isBlocked { get; set; }
        public string[] ogvs { get; set; }
        public string message { get; set; }
        /// <summary>
        /// A per-code error number, separate from the envelope's code in Entity.
        /// </summary>
        public int errorCode { get; set; }
        public bool isTracking { get; set; }
        public bool sold { get; set; }
        public decimal eliminationState { get; set; }
        public decimal mrp { get; set; }
        public decimal smp { get; set; }
        public bool grayZone { get; set; }
        public int innerUnitCount { get; set; }
        public int soldUnitCount { get; set; }
        public string packageType { get; set; }
        public string parent { get; set; }
        public string producerInn { get; set; }

        /// <summary>
        /// The public parameterless constructor lets serializers create the object before setting
        /// properties.
        /// </summary>
        public MarkResultEntry()
        {
        }
    }
}
