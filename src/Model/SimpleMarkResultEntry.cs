/*
 * A reduced per-code state with a subset of MarkResultEntry's fields, carried as
 * SimpleMarkRequestResponse.state.
 */
using System.Text.Json.Serialization;

namespace PeltaFen.Model
{
    [Serializable]
    public class SimpleMarkResultEntry
    {
        public bool found { get; set; }
        public bool valid { get; set; }
        public bool verified { get; set; }
        public bool realizable { get; set; }
        public bool utilised { get; set; }
        public string expireDate { get; set; }
        public bool sold { get; set; }
        public bool isOwner { get; set; }
        public bool isBlocked { get; set; }
        public decimal mrp { get; set; }

        /// <summary>
        /// Parameterless constructor for serializers.
        /// </summary>
        public SimpleMarkResultEntry()
        {
        }
    }
}
