using Newtonsoft.Json;

namespace PeltaFen.Model
{
    public class Cdn
    {
    }

    /// <summary>
    /// CDN
    /// </summary>
    public class Host
    {
        /// <summary>
        /// Base address for the CDN's health and codes-check calls.
        /// </summary>
        public string host { get; set; }
        /// <summary>
        /// 0 means CheckMark may select this host; -1 or any nonzero health code excludes it.
        /// </summary>
        public int status { get; set; }
        /// <summary>
        /// Round-trip ms from the last successful health check.
        /// </summary>
        public long latency { get; set; }
    }

    /// <summary>
    /// CDN info
    /// </summary>
    public class Cdninfo : Entity
    {
        public List<Host> hosts { get; set; }
    }

    /// <summary>
    /// Состояние CDN
    /// </summary>
    public class CdnHealth : Entity
    {
        public long avgTimeMs { get; set; }
    }
}
