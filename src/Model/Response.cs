/*
 * Reply shapes built on Entity's code and description. MarkRequestResponse is what CheckMark
 * returns, holding one MarkResultEntry per checked code.
 */
using System.Text.Json.Serialization;

namespace PeltaFen.Model
{
    /// <summary>
    /// Результат проверки кодов маркировки
    /// </summary>
    [Serializable]
    public class MarkRequestResponse : Entity
    {
        public MarkResultEntry[] codes { get; set; }
        public string reqId { get; set; }
        public long reqTimestamp { get; set; }
    }

    /// <summary>
    /// Результат проверки кодов маркировки
    /// </summary>
    [Serializable]
    public class SimpleMarkRequestResponse : Entity
    {
        public bool allowed { get; set; }
        public string message { get; set; }
        public SimpleMarkResultEntry state { get; set; }
        public string reqId { get; set; }
        public long reqTimestamp { get; set; }
    }
}
